/*
 * Parses a credit-claim reply into the updated balance.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseClaimCredits : ResponseBase<ResponseClaimCredits>
    {
        public DataBalance balance;


        public ResponseClaimCredits() : base("scriptData")
        {

        }


        public override ResponseClaimCredits FromDefault()
        {
            // A fresh balance is built and filled with the -1 and 0 arguments, the same ones used
            // when the reply has no balance node.
            balance = new DataBalance().FromDefault(-1, 0);
            return this;
        }


        public override ResponseClaimCredits FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            object tmp;
            if (dictRoot.TryGetValue("balance", out tmp))
            {
                // The node is cast to a dictionary, so a node of any other shape is passed on as
                // null.
                balance.FromJsonDictNoCheck(tmp as Dictionary<string, object>, -1, 0);
            }
            else
            {
                balance.FromDefault(-1, 0);
            }

            IsValid = true;
            return this;
        }


    }

}
