/*
 * Wraps a successful authentication reply in the GameSparks AuthenticationResponse type, after
 * checking both transport errors and the rc code found in ScriptData.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Text;

namespace Services.GameSparks
{


    // Cloud Code Script responses
    // DataGen script


    [Serializable]
    public class ResponseAuthenticateUserBasic : ResponseBase<ResponseAuthenticateUserBasic>
    {
        public AuthenticationResponse authResponse;



        public ResponseAuthenticateUserBasic() : base("scriptData")
        {

        }

        public override ResponseAuthenticateUserBasic FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            Game game = Game.Instance;
            if (game == null)
                UnityEngine.Debug.LogWarning("Could not find game instance, <color=#ff0000ff>server settings won't be hold</color>");

            // HasError is cleared first, so a reply rejected by CheckResponse reports only its GS
            // errors.
            RCError.HasError = false;
            if (!CheckResponse(eventResponse))
                return this;

            if (!CheckRC(eventResponse))
                return this;


            // The wrapper is built from the whole response BaseData, not just the scriptData node.
            authResponse = new global::GameSparks.Api.Responses.AuthenticationResponse(eventResponse.BaseData);



            IsValid = true;
            return this;
        }


        public override string ToString()
        {
            // A null authResponse, as left by a failed check, prints as null.
            return (new System.Text.StringBuilder("{ auth response : ").Append(((authResponse != null) ? authResponse.ToString() : "null")).Append(" } "))?.ToString();
        }


    }

}
