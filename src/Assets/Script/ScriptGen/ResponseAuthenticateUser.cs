/*
 * Reads the authentication outcome, the result field of scriptData, into ResultStatus. The public
 * path runs the transport check, extracts the scriptData node and hands it to a private
 * FromJsonDict. That method either runs the rc check or forces it to OK, and a parse failure marks
 * the reply invalid instead of throwing.
 */
using System.Collections.Generic;
using System;
using System.Text;


namespace Services.GameSparks
{


    // Cloud Code Script responses
    // DataGen script


    [Serializable]
    public class ResponseAuthenticateUser : ResponseBase<ResponseAuthenticateUser>
    {

		public enum ResultStatus
		{
			MailSent = 0,
			SetDisplayName,
			Authenticate,
		};
		public ResultStatus result;
		public ResponseAuthenticateUser() : base("scriptData")
        {

        }


        public override ResponseAuthenticateUser FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            // The one-argument override always enforces the rc check.
            return FromEventResponse(eventResponse, true);

        }

        private ResponseAuthenticateUser FromJsonDict(Dictionary<string, object> dictionary, bool shouldCheckRC)
        {
            if (shouldCheckRC)
            {
                if (!CheckRC(dictionary))
                {
                    return FromDefault();
                }
            }
            else
            {
                RCError.MainType = GameSparksResponseError.TypeMain.NONE;
                RCError.Type = GameSparksResponseError.TypeSub.OK;
            }

            try
            {
                object obj;
                dictionary.TryGetValue("result", out obj);


				// Enum.Parse is case-sensitive and also accepts numeric text, so both
				// "SetDisplayName" and "1" give SetDisplayName. A missing key leaves obj null, so
				// ToString throws and the catch marks the reply invalid.
				result = (ResultStatus) Enum.Parse(typeof(ResultStatus), obj.ToString());

				IsValid = true;
            }
            catch
            {
                IsValid = false;
            }
            return this;
        }

        public ResponseAuthenticateUser FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse, bool shouldCheckRC)
        {
            Game game = Game.Instance;
            if (game == null)
            {
                UnityEngine.Debug.LogWarning("Could not find game instance, <color=#ff0000ff>server settings won't be hold</color>");
            }
            // A transport failure returns the reply as is, with IsValid left untouched.
            if (!CheckResponse(eventResponse))
                return this;

            return FromJsonDict(_GetRootFromEventResponse(eventResponse) as Dictionary<string, object>, shouldCheckRC);
        }


        public override string ToString()
        {
            return (new System.Text.StringBuilder("{ result : ").Append(result.ToString()).Append(" } "))?.ToString();
        }



    }

}
