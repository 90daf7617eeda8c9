/*
 * Builds a "Game_GetOpponents" request for one race leg and delivers a ResponseGetOpponents. Call
 * packs raceId and legNum as camelCase attributes, and the constructor gives the base a rate value
 * of 0.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetOpponents : RequestBase<ResponseGetOpponents>
    {
        public RequestGetOpponents(System.Action<ResponseGetOpponents> callback, System.Action<ResponseGetOpponents> RCErrorHandler = null, System.Action<ResponseGetOpponents> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_GetOpponents", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetOpponents Call(System.Action<ResponseGetOpponents> callback, int raceId, int legNum, System.Action<ResponseGetOpponents> RCErrorHandler = null, System.Action<ResponseGetOpponents> GSErrorHandler = null)
        {
            RequestGetOpponents request = new RequestGetOpponents(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("raceId", raceId),
                new GameSparksAttribute("legNum", legNum));
            return request;
        }
    }
}
