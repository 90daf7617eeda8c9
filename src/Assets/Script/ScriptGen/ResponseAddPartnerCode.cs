/*
 * Parses a partner-code reply into an optional boat state, and marks the reply valid once the rc
 * check passes.
 */
using System.Collections.Generic;
using System;


namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    [Serializable]
    public class ResponseAddPartnerCode : ResponseBase<ResponseAddPartnerCode>
    {

        public DataBoatState boatState;


        public ResponseAddPartnerCode() : base("scriptData")
        {

        }


        public override ResponseAddPartnerCode FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();


            object obj;
            // boatState is created and filled in one expression. If the key is missing or its
            // parser returns false, the field is set to null.
            if (!dictRoot.TryGetValue("boatState", out obj) || !(boatState = new DataBoatState()).FromJsonDict(obj as Dictionary<string, object>))
                boatState = null;


            IsValid = true;
            return this;
        }


    }

}
