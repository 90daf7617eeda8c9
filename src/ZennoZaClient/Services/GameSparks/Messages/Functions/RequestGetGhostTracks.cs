/*
 * Builds a "Game_GetGhostTrack" request that returns a ResponseGetGhostTracks. Call packs the race
 * id and leg number as the snake_case attributes race_id and leg_num. The constructor gives the
 * base a rate value of 0.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetGhostTracks : RequestBase<ResponseGetGhostTracks>
    {
        public RequestGetGhostTracks(System.Action<ResponseGetGhostTracks> callback, System.Action<ResponseGetGhostTracks> RCErrorHandler = null, System.Action<ResponseGetGhostTracks> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_GetGhostTrack", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetGhostTracks Call(System.Action<ResponseGetGhostTracks> callback, 
            int raceId, int legNum, 
            System.Action<ResponseGetGhostTracks> RCErrorHandler = null, 
            System.Action<ResponseGetGhostTracks> GSErrorHandler = null)
        {
            RequestGetGhostTracks request = new RequestGetGhostTracks(callback, RCErrorHandler, GSErrorHandler, 
                new GameSparksAttribute("race_id", raceId),
                new GameSparksAttribute("leg_num", legNum)
                );
            return request;
        }
    }
}
