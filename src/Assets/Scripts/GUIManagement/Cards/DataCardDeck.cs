using System;
using System.Collections.Generic;
using System.Text;

// A set of cards: count per card type ("cards", "cardsBalance", "welcomePack"...)
public struct DataCardDeck
{
    public bool isWelcome;      // the race's welcome pack
    public bool isSet;          // read from the server
    public Dictionary<BoatCardType, int> cards;

    // Number of cards of that type
    public int Count(BoatCardType cardType)
    {
        int count;
        return (cards != null && cards.TryGetValue(cardType, out count)) ? Math.Max(0, count) : 0;
    }

    // Number of cards, all types
    public int Sum
    {
        get
        {
            int sum = 0;
            if (cards != null)
            {
                foreach (KeyValuePair<BoatCardType, int> pair in cards)
                {
                    sum += Math.Max(0, pair.Value);
                }
            }
            return sum;
        }
    }

    // One entry per card, in card type order
    public List<BoatCardType> Splitted
    {
        get
        {
            List<BoatCardType> splitted = new List<BoatCardType>();
            if (cards == null)
            {
                return splitted;
            }

            List<BoatCardType> types = new List<BoatCardType>(cards.Keys);
            types.Sort();
            foreach (BoatCardType cardType in types)
            {
                for (int i = Count(cardType); i > 0; i--)
                {
                    splitted.Add(cardType);
                }
            }
            return splitted;
        }
    }

    // Adds another deck's cards to this one
    public void Add(DataCardDeck other)
    {
        if (other.cards == null)
        {
            return;
        }

        if (cards == null)
        {
            cards = new Dictionary<BoatCardType, int>();
        }

        foreach (KeyValuePair<BoatCardType, int> pair in other.cards)
        {
            cards[pair.Key] = Count(pair.Key) + Math.Max(0, pair.Value);
        }
    }

    // { "HL": 2, "WF": 1, ... }
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        cards = new Dictionary<BoatCardType, int>();
        isSet = false;
        if (dictRoot == null)
        {
            return false;
        }

        BoatCardType cardType;
        int count;
        foreach (KeyValuePair<string, object> pair in dictRoot)
        {
            if (pair.Value != null && Enum.TryParse(pair.Key, out cardType) && cardType != BoatCardType.NONE
                && int.TryParse(pair.Value.ToString(), out count))
            {
                cards[cardType] = count;
            }
        }

        isSet = true;
        return true;
    }

    // [ "HL", "WF", "HL", ... ]: one entry per card
    public bool FromJsonList(List<object> listRoot)
    {
        cards = new Dictionary<BoatCardType, int>();
        isSet = false;
        if (listRoot == null)
        {
            return false;
        }

        BoatCardType cardType;
        foreach (object item in listRoot)
        {
            if (item != null && Enum.TryParse(item.ToString(), out cardType) && cardType != BoatCardType.NONE)
            {
                cards[cardType] = Count(cardType) + 1;
            }
        }

        isSet = true;
        return true;
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder("Cards: ");
        if (cards == null || cards.Count == 0)
        {
            return builder.Append("none").ToString();
        }

        foreach (KeyValuePair<BoatCardType, int> pair in cards)
        {
            builder.Append("[").Append(pair.Key).Append(": ").Append(pair.Value).Append("] ");
        }
        return builder.ToString();
    }
}
