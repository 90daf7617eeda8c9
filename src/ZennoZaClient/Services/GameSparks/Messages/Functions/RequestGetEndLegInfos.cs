/*
 * Builds a request for the server event "Game_EndLegInfos" that reports its result as a
 * ResponseGetEndLegInfos. The static Call is the entry point: it packs the race and leg numbers as
 * attributes and passes them, with the callback and the optional RC and GS error handlers, to the
 * constructor, which gives the base a rate value of 0.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetEndLegInfos : RequestBase<ResponseGetEndLegInfos>
    {
        public RequestGetEndLegInfos(System.Action<ResponseGetEndLegInfos> callback, System.Action<ResponseGetEndLegInfos> RCErrorHandler = null, System.Action<ResponseGetEndLegInfos> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_EndLegInfos", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetEndLegInfos Call(                           
            System.Action<ResponseGetEndLegInfos> callback, 
            int race_id, int leg_num,
            System.Action<ResponseGetEndLegInfos> RCErrorHandler = null, 
            System.Action<ResponseGetEndLegInfos> GSErrorHandler = null)
        {
            // The keys race_id and leg_num are snake_case, the same keys RequestGetRecordEndInfos
            // sends when it targets this event.
            RequestGetEndLegInfos request = new RequestGetEndLegInfos(callback, RCErrorHandler, GSErrorHandler, 
                new GameSparksAttribute("race_id", race_id),
                new GameSparksAttribute("leg_num", leg_num)
                );

            
            return request;
        }
    }
}
