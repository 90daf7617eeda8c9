/*
 * Requests map info through the "Meta_GetMapInfo" server event, using the hourly call-rate
 * constant, no attributes from Call, and optional error handlers.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetMapInfo : RequestBase<ResponseGetMapInfo>
    {
        /// <summary>
        /// Unlike the sibling requests, this one passes an extra false to the base constructor
        /// before the attributes.
        /// </summary>
        public RequestGetMapInfo(System.Action<ResponseGetMapInfo> callback, System.Action<ResponseGetMapInfo> RCErrorHandler = null, System.Action<ResponseGetMapInfo> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Meta_GetMapInfo", callback, RequestBase<ResponseGetMapInfo>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, false, attributes)
        {
        }

        public static RequestGetMapInfo Call(System.Action<ResponseGetMapInfo> callback, System.Action<ResponseGetMapInfo> RCErrorHandler = null, System.Action<ResponseGetMapInfo> GSErrorHandler = null)
        {
            RequestGetMapInfo request = new RequestGetMapInfo(callback, RCErrorHandler, GSErrorHandler);
            return request;
        }
    }
}
