using System.Collections.Generic;
using System.Text;

/// <summary>
/// Prices of the boat options for a leg ("optionPrices" : { "foil" : 100, ... })
/// </summary>
public class DataOptions
{
    private Dictionary<BoatOptionType, int> m_prices = new Dictionary<BoatOptionType, int>();

    public DataOptions FromJsonDict(Dictionary<string, object> dictRoot)
    {
        m_prices.Clear();
        if (dictRoot == null)
            return this;
        foreach (KeyValuePair<string, object> pair in dictRoot)
        {
            BoatOptionType optionType;
            int price;
            if (pair.Value != null && System.Enum.TryParse(pair.Key, out optionType) && int.TryParse(pair.Value.ToString(), out price))
                m_prices[optionType] = price;
        }
        return this;
    }

    public int GetOptionPrice(BoatOptionType optionType)
    {
        int price;
        return m_prices.TryGetValue(optionType, out price) ? price : 0;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder("{ ");
        foreach (KeyValuePair<BoatOptionType, int> pair in m_prices)
            sb.AppendFormat("{0} : {1} ", pair.Key, pair.Value);
        return sb.Append("}").ToString();
    }
}
