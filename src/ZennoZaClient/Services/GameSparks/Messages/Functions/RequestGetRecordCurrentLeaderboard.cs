/*
 * Builds an "LDB_GetGateRank" request for the rank at one gate of a race leg. It returns the same
 * ResponseGetLeaderboardRank type as RequestGetLeaderboardRank, and the base rate value is 0.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetRecordCurrentLeaderboard : RequestBase<ResponseGetLeaderboardRank>
    {
        public RequestGetRecordCurrentLeaderboard(System.Action<ResponseGetLeaderboardRank> callback,
            System.Action<ResponseGetLeaderboardRank> RCErrorHandler = null, System.Action<ResponseGetLeaderboardRank> GSErrorHandler = null,
            params GameSparksAttribute[] attributes)
            : base("LDB_GetGateRank", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetRecordCurrentLeaderboard Call(System.Action<ResponseGetLeaderboardRank> callback,
            int raceId, int legNum, int gate,
            System.Action<ResponseGetLeaderboardRank> RCErrorHandler = null,
            System.Action<ResponseGetLeaderboardRank> GSErrorHandler = null)
        {
            // The gate number is sent alongside race_id and leg_num with no range check, so 0 or
            // negative values go through unchanged.
            RequestGetRecordCurrentLeaderboard request = new RequestGetRecordCurrentLeaderboard(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("race_id", raceId), 
                new GameSparksAttribute("leg_num", legNum),
                new GameSparksAttribute("gate", gate));
            return request;
        }
    }
}
