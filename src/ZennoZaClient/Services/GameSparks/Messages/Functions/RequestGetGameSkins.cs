/*
 * Builds a "Game_GetSkins" request for one race leg. The constructor chooses the base's rate
 * value, either the default of 600 or 0 when the caller forces a refresh.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetGameSkins : RequestBase<ResponseGetGameSkins>
    {
        /// <summary>
        /// 10 × 60 = 600. This is passed to the base unless forceRefresh is true, in which case 0
        /// is passed instead.
        /// </summary>
        private const float defaultCache = 10 * 60f;
        public RequestGetGameSkins(System.Action<ResponseGetGameSkins> callback, System.Action<ResponseGetGameSkins> RCErrorHandler = null, System.Action<ResponseGetGameSkins> GSErrorHandler = null, bool forceRefresh = false, params GameSparksAttribute[] attributes)
            : base("Game_GetSkins", callback, forceRefresh ? 0 : defaultCache, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetGameSkins Call(System.Action<ResponseGetGameSkins> callback,
            int raceId, int leg_num,
            System.Action<ResponseGetGameSkins> RCErrorHandler = null, 
            System.Action<ResponseGetGameSkins> GSErrorHandler = null, bool forceRefresh=false)
        {
            // forceRefresh is placed before the params attributes because those must come last in
            // the constructor's parameter list.
            RequestGetGameSkins request = new RequestGetGameSkins(callback, RCErrorHandler, GSErrorHandler, forceRefresh, 
                new GameSparksAttribute("race_id", raceId), 
                new GameSparksAttribute("leg_num", leg_num));
            return request;
        }
    }
}
