/*
 * Builds a BoatPolar from the "polar" object in a GameSparks event response's script data. Only a
 * polar whose FromGSData succeeds is kept and marks the response valid. Every other path,
 * including a failed parse, goes through FromDefault, which sets data to null.
 */
using UnityEngine;
using UnityEngine.Networking;
using GameSparks.Core;
using GameSparks.Api.Requests;

//
// Response to :
//  GetPolarData
//
namespace Services.GameSparks
{
	public class ResponseGetPolar : ResponseBase<ResponseGetPolar>
	{
        public BoatPolar data = null;

        public ResponseGetPolar() : base("scriptData", true) { }

        public override ResponseGetPolar FromDefault()
        {
            data = null;
            return this;
		}

        public override ResponseGetPolar FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if(eventResponse.ScriptData != null)
            {
                GSData gsPolar = eventResponse.ScriptData.GetGSData("polar");
                if(gsPolar != null)
                {
                    // Created before parsing, but a failed parse falls through to FromDefault,
                    // which discards it.
                    data = new BoatPolar();
                    if (data.FromGSData(gsPolar))
                    {
                        IsValid = true;
                        return this;
                    }
                }
            }
           
            return FromDefault();
          }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
