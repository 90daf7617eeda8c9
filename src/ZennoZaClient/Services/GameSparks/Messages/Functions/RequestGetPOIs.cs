/*
 * Builds an "Ad_GetPOIs" request with a fixed base rate value of 10 × 60 = 600. Call sends the
 * race, leg and language only when both numbers are positive. Its defaults are race 101, leg 1 and
 * "EN".
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetPOIs : RequestBase<ResponseGetPOIs>
    {
        public RequestGetPOIs(System.Action<ResponseGetPOIs> callback, System.Action<ResponseGetPOIs> RCErrorHandler = null, System.Action<ResponseGetPOIs> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Ad_GetPOIs", callback, 10* 60, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetPOIs Call(System.Action<ResponseGetPOIs> callback,
            int raceId = 101, int legNum = 1, string lang="EN",
            System.Action<ResponseGetPOIs> RCErrorHandler = null,
            System.Action<ResponseGetPOIs> GSErrorHandler = null)
        {
            // If raceId or legNum is 0 or negative, the request is built with no attributes at
            // all, and lang is dropped as well.
            if (raceId > 0 && legNum > 0)
            {
                return new RequestGetPOIs(callback, RCErrorHandler, GSErrorHandler,
                    new GameSparksAttribute("race_id", raceId),
                    new GameSparksAttribute("leg_num", legNum),
                    new GameSparksAttribute("language", lang)
                    );
            }
            return new RequestGetPOIs(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
