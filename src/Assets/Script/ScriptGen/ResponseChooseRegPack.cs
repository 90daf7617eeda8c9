/*
 * Parses a registration-pack reply into the time of the next pack, a timer built from that time,
 * and the full and given card decks.
 */
using System.Collections.Generic;
using System.Text;


namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseChooseRegPack : ResponseBase<ResponseChooseRegPack>
    {
        public long NextRegPackTime;
        public Timer RegTimer;
        public DataCardDeck givenCards;
        public DataCardDeck cards;


        public ResponseChooseRegPack() : base("scriptData")
        {

        }


        public override ResponseChooseRegPack FromDefault()
        {
            // -1 marks a reply that failed its checks, while a reply lacking the time gets 0
            // below.
            NextRegPackTime = -1;
            givenCards = default(DataCardDeck);
            cards = default(DataCardDeck);
            RegTimer = new Timer();
            return this;
        }


        public override ResponseChooseRegPack FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            object obj;
            // The value is read through its text, so a missing key, a null value or non-integer
            // text such as 12.5 falls back to 0.
            if (!dictRoot.TryGetValue("NextRegPackTime", out obj) || obj == null || !(long.TryParse(obj.ToString(), out NextRegPackTime)))
            {
                NextRegPackTime = 0;
            }

            // The timer is rebuilt on every accepted reply, from whatever time was settled above.
            RegTimer = new Timer(NextRegPackTime, true);

            // Each deck is reset before its optional parse; cards arrives as an object and
            // givenCards as an array.
            cards = default(DataCardDeck);
            if (dictRoot.ContainsKey("cards"))
            {
                cards.FromJsonDict(dictRoot["cards"] as Dictionary<string, object>);
            }

            givenCards = default(DataCardDeck);
            if (dictRoot.ContainsKey("givenCards"))
            {
                givenCards.FromJsonList(dictRoot["givenCards"] as List<object>);
            }
            obj = null;




            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("RegPack : ")
                .Append("RegTimer: ")
                .Append(RegTimer)
                .Append("All cards")
                .Append(cards)
                .Append("Given cards")
                .Append(givenCards);

            return builder?.ToString();
        }


    }


}
