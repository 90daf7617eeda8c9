using System.Collections.Generic;
using System.Text;

// Yacht club (_id, name, countryCode), convertible to UserInfos.Personal.Local
public struct DataYachtClub
{
    public int _id;
    public string name;
    public string countryCode;

    public UserInfos.Personal.Local ToLocal()
    {
        return new UserInfos.Personal.Local
        {
            id = this._id,
            name = this.name
        };
    }

    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
        {
            return false;
        }

        object tmp;

        // _id
        if (!dictRoot.TryGetValue("_id", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out _id))
        {
            return false;
        }

        // name
        if (dictRoot.TryGetValue("name", out tmp) && tmp != null)
        {
            name = tmp.ToString();
        }
        else
        {
            return false;
        }

        // countryCode, may be missing
        countryCode = (dictRoot.TryGetValue("countryCode", out tmp) && tmp != null) ? tmp.ToString() : null;

        return true;
    }

    public override string ToString()
    {
        return new StringBuilder("_id : ").Append(_id).Append(", name : ").Append(name).Append(", countryCode : ").Append(countryCode).ToString();
    }
}
