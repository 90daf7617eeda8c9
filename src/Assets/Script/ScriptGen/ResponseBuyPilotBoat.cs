/*
 * Parses a pilot-boat purchase reply into an optional boat state and balance, and marks the reply
 * valid once the rc check passes.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseBuyPilotBoat : ResponseBase<ResponseBuyPilotBoat>
    {
        public DataBoatState boatState;                                                               // Boat info
        public DataBalance balance;


        public ResponseBuyPilotBoat() : base("scriptData")
        {

        }


        public override ResponseBuyPilotBoat FromDefault()
        {
            return this;
        }


        public override ResponseBuyPilotBoat FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            object obj;
            // A missing boatState key or a failed parse sets the field to null.
            if (!dictRoot.TryGetValue("boatState", out obj) || !(boatState = new DataBoatState()).FromJsonDict(obj as Dictionary<string, object>))
                boatState = null;


            // balance is reset first, so a reply without a balance node leaves the default value
            // rather than an earlier one.
            balance = default(DataBalance);
            if (dictRoot.ContainsKey("balance"))
            {
                balance.FromJsonDict(dictRoot["balance"] as Dictionary<string, object>);
            }

            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            string strBuy = "BuyPilotBoat:";


            // Returns only a fixed label; no field values are printed.
            return strBuy;
        }


    }


}
