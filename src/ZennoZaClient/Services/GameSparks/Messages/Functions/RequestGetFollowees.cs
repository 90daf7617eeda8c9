/*
 * Builds a "Game_GetFollowedBoats" request for one race leg. Its result is a ResponseGetOpponents,
 * the same response type used by RequestGetFleet and RequestGetOpponents.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetFollowees : RequestBase<ResponseGetOpponents>
    {
        public RequestGetFollowees(System.Action<ResponseGetOpponents> callback, System.Action<ResponseGetOpponents> RCErrorHandler = null, System.Action<ResponseGetOpponents> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_GetFollowedBoats", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetFollowees Call(System.Action<ResponseGetOpponents> callback, int raceId, int legNum, System.Action<ResponseGetOpponents> RCErrorHandler = null, System.Action<ResponseGetOpponents> GSErrorHandler = null)
        {
            // The Call parameters are camelCase, but the attribute keys sent are the snake_case
            // race_id and leg_num.
            RequestGetFollowees request = new RequestGetFollowees(callback, RCErrorHandler, GSErrorHandler, 
                new GameSparksAttribute("race_id", raceId),
                new GameSparksAttribute("leg_num", legNum));
               
            return request;
        }

    }
}
