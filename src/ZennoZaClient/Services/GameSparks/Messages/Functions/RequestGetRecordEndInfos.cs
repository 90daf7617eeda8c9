/*
 * Builds an end-of-record-info request whose event depends on isEventFinished. Call attaches the
 * race and leg only when both are positive. Because the default raceId is 0, a call without
 * arguments sends no attributes.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetRecordEndInfos : RequestBase<ResponseGetRecordEndInfos>
    {
        /// <summary>
        /// When isEventFinished is true, this targets "Game_EndLegInfos", the same event as
        /// RequestGetEndLegInfos, but its result is read as a ResponseGetRecordEndInfos. Otherwise
        /// it targets "Game_EndAttemptInfos".
        /// </summary>
        public RequestGetRecordEndInfos(System.Action<ResponseGetRecordEndInfos> callback, System.Action<ResponseGetRecordEndInfos> RCErrorHandler = null, System.Action<ResponseGetRecordEndInfos> GSErrorHandler = null, bool isEventFinished=false, params GameSparksAttribute[] attributes)
            : base(isEventFinished? "Game_EndLegInfos" :"Game_EndAttemptInfos", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetRecordEndInfos Call(System.Action<ResponseGetRecordEndInfos> callback, 
            int raceId = 0, int legNum = 1, bool isEventFinished=false, 
            System.Action<ResponseGetRecordEndInfos> RCErrorHandler = null,
            System.Action<ResponseGetRecordEndInfos> GSErrorHandler = null)
        {
            // For example, raceId 5 and legNum 1 sends race_id 5 and leg_num 1, while raceId 0
            // falls through to a request with no attributes.
            if (raceId > 0 && legNum > 0) 
                return new RequestGetRecordEndInfos(callback, RCErrorHandler, GSErrorHandler, 
                    isEventFinished,
                    new GameSparksAttribute("race_id", raceId), 
                    new GameSparksAttribute("leg_num", legNum));
            return new RequestGetRecordEndInfos(callback, RCErrorHandler, GSErrorHandler, isEventFinished);
        }
    }
}
