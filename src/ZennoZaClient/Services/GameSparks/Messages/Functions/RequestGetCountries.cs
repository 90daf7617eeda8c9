/*
 * Asks the "Meta_GetCountries" server event for the country list through the shared RequestBase
 * pipeline, using the hourly call-rate constant and optional handlers for the two kinds of error.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetCountries : RequestBase<ResponseGetCountries>
    {
        public RequestGetCountries(System.Action<ResponseGetCountries> callback, System.Action<ResponseGetCountries> RCErrorHandler = null, System.Action<ResponseGetCountries> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Meta_GetCountries", callback, RequestBase<ResponseGetCountries>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetCountries Call(System.Action<ResponseGetCountries> callback, 
            System.Action<ResponseGetCountries> RCErrorHandler = null, 
            System.Action<ResponseGetCountries> GSErrorHandler = null)
        {
            // No attributes are sent, and this empty array is the same as leaving out the params
            // argument.
            RequestGetCountries request = new RequestGetCountries(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[0]);
            return request;
        }
    }
}
