/*
 * Builds a "Game_GetRegPack" request with a fixed base rate value of 10 × 60 = 600. The race and
 * leg are attached only when both are positive. Because raceId defaults to 0, a call without
 * arguments sends none.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetRegPacks : RequestBase<ResponseGetRegPacks>
    {
        public RequestGetRegPacks(System.Action<ResponseGetRegPacks> callback, System.Action<ResponseGetRegPacks> RCErrorHandler = null, System.Action<ResponseGetRegPacks> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_GetRegPack", callback, 10 * 60, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetRegPacks Call(System.Action<ResponseGetRegPacks> callback,
            int raceId = 0, int legNum = 1,
            System.Action<ResponseGetRegPacks> RCErrorHandler = null,
            System.Action<ResponseGetRegPacks> GSErrorHandler = null)
        {
            // The keys here are the camelCase raceId and legNum. Any raceId or legNum of 0 or
            // below skips them both.
            if (raceId > 0 && legNum > 0) return new RequestGetRegPacks(callback, RCErrorHandler, GSErrorHandler,
                    new GameSparksAttribute("raceId", raceId),
                    new GameSparksAttribute("legNum", legNum));
            return new RequestGetRegPacks(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
