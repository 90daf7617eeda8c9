using System;
using System.Collections.Generic;
using System.Text;

// A card pack sold for credits in a race (Shop_GetCardsPack "packs")
public struct DataCardPack
{
    public BoatCardType code;           // pack of that card type, NONE for the solo card
    public BoatCardType soloCardType;   // the solo card's type
    public int nb;                      // cards in the pack
    public int credits;                 // price

    private string m_code;              // code as the server sent it

    // Code to send back to buy this pack
    public string WantedCode
    {
        get { return m_code; }
    }

    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        code = BoatCardType.NONE;
        soloCardType = BoatCardType.NONE;
        nb = 0;
        credits = 0;
        m_code = null;

        if (dictRoot == null)
        {
            return false;
        }

        object val;
        if (dictRoot.TryGetValue("code", out val) && val != null)
        {
            m_code = val.ToString();
            if (!Enum.TryParse(m_code, out code))
            {
                code = BoatCardType.NONE;
            }
        }

        if (dictRoot.TryGetValue("soloCardType", out val) && val != null && !Enum.TryParse(val.ToString(), out soloCardType))
        {
            soloCardType = BoatCardType.NONE;
        }

        if (!dictRoot.TryGetValue("nb", out val) || val == null || !int.TryParse(val.ToString(), out nb))
        {
            nb = 0;
        }

        if (!dictRoot.TryGetValue("credits", out val) || val == null || !int.TryParse(val.ToString(), out credits))
        {
            credits = 0;
        }

        return m_code != null;
    }

    public override string ToString()
    {
        return new StringBuilder("{ code : ").Append(m_code)
            .Append(", soloCardType : ").Append(soloCardType)
            .Append(", nb : ").Append(nb)
            .Append(", credits : ").Append(credits).Append(" }").ToString();
    }
}
