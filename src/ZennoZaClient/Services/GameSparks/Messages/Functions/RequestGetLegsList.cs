/*
 * Builds a "Leg_GetList" request that carries no attributes and gives the base a rate value of 0.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetLegsList : RequestBase<ResponseGetLegsList>
    {
        public RequestGetLegsList(System.Action<ResponseGetLegsList> callback, 
            System.Action<ResponseGetLegsList> RCErrorHandler = null, 
            System.Action<ResponseGetLegsList> GSErrorHandler = null, 
            params GameSparksAttribute[] attributes)
            : base("Leg_GetList", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetLegsList Call(System.Action<ResponseGetLegsList> callback, 
            System.Action<ResponseGetLegsList> RCErrorHandler = null, 
            System.Action<ResponseGetLegsList> GSErrorHandler = null)
        {
            // No params attributes are passed, so the base receives an empty attribute array.
            RequestGetLegsList request = new RequestGetLegsList(callback,
                RCErrorHandler, GSErrorHandler);


            return request;
        }
    }
}
