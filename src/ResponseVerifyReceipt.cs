using System.Collections.Generic;

namespace Services.GameSparks
{
    // Store receipt checked by the server (Google Play / iOS buy goods):
    // the credits it added and the new balance
    public class ResponseVerifyReceipt : ResponseBase<ResponseVerifyReceipt>
    {
        public int numCreditsAdded;
        public DataBalance balance;

        public ResponseVerifyReceipt() : base("scriptData", true) { }

        public override ResponseVerifyReceipt FromDefault()
        {
            numCreditsAdded = 0;
            balance.FromDefault(-1, 0);
            return this;
        }

        public override ResponseVerifyReceipt FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }

            object tmp;
            if (!dictRoot.TryGetValue("numCreditsAdded", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out numCreditsAdded))
            {
                numCreditsAdded = 0;
            }

            dictRoot.TryGetValue("balance", out tmp);
            balance.FromJsonDictNoCheck(tmp as Dictionary<string, object>, -1, 0);

            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            return "VerifyReceipt: credits added " + numCreditsAdded + ", " + balance;
        }
    }
}
