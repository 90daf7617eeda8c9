/*
 * Requests one polar by id from the "Meta_GetPolar" event, and Call wraps the id as the "polar_id"
 * attribute.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetPolar : RequestBase<ResponseGetPolar>
    {
        public RequestGetPolar(System.Action<ResponseGetPolar> callback,
            System.Action<ResponseGetPolar> RCErrorHandler = null, 
            System.Action<ResponseGetPolar> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Meta_GetPolar", callback, 60 * 60, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetPolar Call(System.Action<ResponseGetPolar> callback,
            int polar_id,
            System.Action<ResponseGetPolar> RCErrorHandler = null,
            System.Action<ResponseGetPolar> GSErrorHandler = null)
        {
            // polar_id is always sent without any check on its value, so 0 or a negative id goes
            // to the server as it is.
            RequestGetPolar request = new RequestGetPolar(callback,
                RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("polar_id", polar_id)
                );


            return request;
        }
    }
}
