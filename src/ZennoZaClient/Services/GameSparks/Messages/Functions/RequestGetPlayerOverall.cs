/*
 * Builds a "Race_GetPlayerOverall" request for a whole race, keyed only by race_id, with a fixed
 * base rate value of 10 × 60 = 600.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetPlayerOverall : RequestBase<ResponseGetPlayerOverall>
    {
        public RequestGetPlayerOverall(System.Action<ResponseGetPlayerOverall> callback, System.Action<ResponseGetPlayerOverall> RCErrorHandler = null, System.Action<ResponseGetPlayerOverall> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Race_GetPlayerOverall", callback, 10 * 60, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetPlayerOverall Call(System.Action<ResponseGetPlayerOverall> callback,
            int race_id,
            System.Action<ResponseGetPlayerOverall> RCErrorHandler = null,
            System.Action<ResponseGetPlayerOverall> GSErrorHandler = null)
        {
            // No leg number is sent, unlike most sibling requests, so the query covers the race as
            // a whole.
            RequestGetPlayerOverall request = new RequestGetPlayerOverall(callback,
                RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("race_id", race_id)
                );


            return request;
        }
    }
}
