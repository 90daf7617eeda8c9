/*
 * Accepts a change-of-details reply once it has no transport errors and its ScriptData carries rc
 * ok.
 */
using System;


namespace Services.GameSparks
{
    // GameSparks Script responses
    // DataGen script

    [Serializable]
    public class ResponseChangeUserDetails : ResponseBase<ResponseChangeUserDetails>
    {
        public ResponseChangeUserDetails() : base("scriptData")
        {

        }


        public override ResponseChangeUserDetails FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            // Cleared first, so a transport failure reports only GS errors and no stale
            // HasRCError.
            RCError.HasError = false;
            if (!CheckResponse(eventResponse))
                return this;

            if (!CheckRC(eventResponse))
                return this;
            IsValid = true;
            return this;
        }


    }

}
