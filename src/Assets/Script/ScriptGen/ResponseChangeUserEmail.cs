/*
 * Accepts a change-of-email reply when it has no transport errors and the rc code in its
 * ScriptData is ok.
 */
using System;

namespace Services.GameSparks
{
    // GameSparks Script responses
    // DataGen script


    [Serializable]
    public class ResponseChangeUserEmail : ResponseBase<ResponseChangeUserEmail>
    {


        public ResponseChangeUserEmail() : base("scriptData")
        {

        }


        public override ResponseChangeUserEmail FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {

            RCError.HasError = false;


            if (!CheckResponse(eventResponse))
                return this;

            // The rc code comes from ScriptData, not from a parsed JSON node.
            if (!CheckRC(eventResponse))
                return this;

            IsValid = true;
            return this;
        }


    }

}
