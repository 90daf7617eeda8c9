using System;
using System.Collections.Generic;
using System.Text;

// Credits price of each boat option in a leg ("optionPrices": { "foil": 300, ... })
public class DataOptions
{
    private Dictionary<BoatOptionType, int> m_prices = new Dictionary<BoatOptionType, int>();

    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        m_prices.Clear();
        if (dictRoot == null)
        {
            return false;
        }

        BoatOptionType optionType;
        int price;
        foreach (KeyValuePair<string, object> pair in dictRoot)
        {
            if (pair.Value != null && Enum.TryParse(pair.Key, out optionType) && int.TryParse(pair.Value.ToString(), out price))
            {
                m_prices[optionType] = price;
            }
        }
        return true;
    }

    // Price of the option, 0 when the leg gives none
    public int GetOptionPrice(BoatOptionType optionType)
    {
        int price;
        return m_prices.TryGetValue(optionType, out price) ? price : 0;
    }

    /// <summary>One option's price, as the leg details' local cache keeps it</summary>
    public struct OptionPrice
    {
        public BoatOptionType option;
        public int price;
    }

    /// <summary>The prices as a list: the leg details' local cache (XmlSerializer) keeps public members only</summary>
    public OptionPrice[] Prices
    {
        get
        {
            List<OptionPrice> prices = new List<OptionPrice>();
            foreach (KeyValuePair<BoatOptionType, int> pair in m_prices) { prices.Add(new OptionPrice { option = pair.Key, price = pair.Value }); }
            return prices.ToArray();
        }
        set
        {
            m_prices.Clear();
            if (value == null) { return; }
            foreach (OptionPrice p in value) { m_prices[p.option] = p.price; }
        }
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder("{ ");
        foreach (KeyValuePair<BoatOptionType, int> pair in m_prices)
        {
            builder.Append(pair.Key).Append(" : ").Append(pair.Value).Append(", ");
        }
        return builder.Append("}").ToString();
    }
}
