/*
 * Requests the shop packs from the "Shop_GetPacks" event, optionally limited to one race leg,
 * using the hourly call-rate constant.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetPacks : RequestBase<ResponseGetPacks>
    {
        public RequestGetPacks(System.Action<ResponseGetPacks> callback, System.Action<ResponseGetPacks> RCErrorHandler = null, System.Action<ResponseGetPacks> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Shop_GetPacks", callback, RequestBase<ResponseGetPacks>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetPacks Call(System.Action<ResponseGetPacks> callback, 
            int raceId = 0, int legNum = 1, 
            System.Action<ResponseGetPacks> RCErrorHandler = null, 
            System.Action<ResponseGetPacks> GSErrorHandler = null)
        {
            // Both ids must be positive for the race scope to be sent. With the defaults raceId 0
            // and legNum 1, or with raceId 5 and legNum 0, the request goes out with no
            // attributes.
            if(raceId > 0 && legNum > 0)
            {
                return new RequestGetPacks(callback, RCErrorHandler, GSErrorHandler, 
                    new GameSparksAttribute("raceId", raceId),
                    new GameSparksAttribute("legNum", legNum)
                    );
            }
            return new RequestGetPacks(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
