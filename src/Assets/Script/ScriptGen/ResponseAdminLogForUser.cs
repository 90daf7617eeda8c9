/*
 * Accepts admin log replies without reading them.
 */
using System;

namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    [Serializable]
    public class ResponseAdminLogForUser : ResponseBase<ResponseAdminLogForUser>
    {



        public ResponseAdminLogForUser() : base("scriptData")
        {

        }


        /// <summary>
        /// Skips CheckResponse and CheckRC, so neither the GS errors nor the rc code of the reply
        /// are looked at.
        /// </summary>
        public override ResponseAdminLogForUser FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {

            // Always return OK
            RCError.HasError = false;

            IsValid = true;
            return this;
        }

        


    }

}
