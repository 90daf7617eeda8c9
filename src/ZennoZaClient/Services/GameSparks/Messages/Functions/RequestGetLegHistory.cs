/*
 * Builds a "Leg_GetHistory" request for one page of results. The only attribute is pageNumber, and
 * the constructor gives the base a fixed rate value of 10 × 60 = 600.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetLegHistory : RequestBase<ResponseGetLegHistory>
    {
        public RequestGetLegHistory(System.Action<ResponseGetLegHistory> callback, System.Action<ResponseGetLegHistory> RCErrorHandler = null, System.Action<ResponseGetLegHistory> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Leg_GetHistory", callback, 10 * 60, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetLegHistory Call(System.Action<ResponseGetLegHistory> callback, 
            int pageNumber,
            System.Action<ResponseGetLegHistory> RCErrorHandler = null, 
            System.Action<ResponseGetLegHistory> GSErrorHandler = null)
        {
            // The page number is passed on as given, with no range check.
            RequestGetLegHistory request = new RequestGetLegHistory(callback,
                RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("pageNumber", pageNumber)
                );


            return request;
        }
    }
}
