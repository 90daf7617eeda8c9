/*
 * Parses a card-pack purchase reply into the new balance, the cards left and the cards given. An
 * rc failure leaves every field as it was.
 */
using System.Collections.Generic;
using System.Text;


namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseBuyCardsPack : ResponseBase<ResponseBuyCardsPack>
    {
        public DataBalance balance;
        public DataCardDeck remainingCards;
        public DataCardDeck givenCards;


        public ResponseBuyCardsPack() : base("scriptData")
        {

        }


        /// <summary>
        /// Returns this without resetting the three fields.
        /// </summary>
        public override ResponseBuyCardsPack FromDefault()
        {
            return this;
        }


        public override ResponseBuyCardsPack FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            object tmp;
            if (dictRoot.TryGetValue("balance", out tmp))
            {
                // A balance node is parsed with the same -1 and 0 arguments that the default path
                // below uses.
                balance.FromJsonDictNoCheck(tmp as Dictionary<string, object>, -1, 0);
            }
            else
            {
                balance.FromDefault(-1, 0);
            }
            // Both deck keys are required, because the indexer throws when one is absent.
            // remainingCards arrives as an object and givenCards as an array.
            remainingCards.FromJsonDict(dictRoot["remainingCards"] as Dictionary<string, object>);
            givenCards.FromJsonList(dictRoot["givenCards"] as List<object>);
            tmp = null;



            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            // The parts are appended without separators.
            StringBuilder builder = new StringBuilder("BuyCardPack: ")
                .Append(balance)
                .Append("Remaining Cards: ")
                .Append(remainingCards)
                .Append("Given cards: ")
                .Append(givenCards);
            return builder?.ToString();
        }


    }


}
