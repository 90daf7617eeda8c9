using System.Collections.Generic;
using System.Text;

// Partner branding of a leg or a boat ("branding" in legs list / boat state)
public struct DataBranding
{
    public string id;
    public string name;
    public string parent;       // branding this one belongs to, if any
    public bool ranking;        // has its own ranking

    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        id = string.Empty;
        name = string.Empty;
        parent = string.Empty;
        ranking = false;

        if (dictRoot == null)
        {
            return false;
        }

        object val;

        if (dictRoot.TryGetValue("id", out val) && val != null)
        {
            id = val.ToString();
        }

        if (dictRoot.TryGetValue("name", out val) && val != null)
        {
            name = val.ToString();
        }

        if (dictRoot.TryGetValue("parent", out val) && val != null)
        {
            parent = val.ToString();
        }

        if (!dictRoot.TryGetValue("ranking", out val) || val == null || !bool.TryParse(val.ToString(), out ranking))
        {
            ranking = false;
        }

        return true;
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder("{ ");
        stringBuilder.AppendFormat("id : {0}", id);
        stringBuilder.AppendFormat(", name : {0}", name);
        stringBuilder.AppendFormat(", parent : {0}", parent);
        stringBuilder.AppendFormat(", ranking : {0}", ranking);
        stringBuilder.Append(" }");
        return stringBuilder.ToString();
    }
}
