/*
 * Requests the regions of a country from the "Meta_GetRegions" event, using the hourly call-rate
 * constant and optional error handlers.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetRegions : RequestBase<ResponseGetRegions>
    {
        public RequestGetRegions(System.Action<ResponseGetRegions> callback, System.Action<ResponseGetRegions> RCErrorHandler = null, System.Action<ResponseGetRegions> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Meta_GetRegions", callback, RequestBase<ResponseGetRegions>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetRegions Call(System.Action<ResponseGetRegions> callback, string countryCode="", System.Action<ResponseGetRegions> RCErrorHandler = null, System.Action<ResponseGetRegions> GSErrorHandler = null)
        {
            // countryCode is always attached, even when left at its default, so the server
            // receives an empty string rather than no attribute.
            RequestGetRegions request = new RequestGetRegions(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("countryCode", countryCode));
            return request;
        }
    }
}
