/*
 * Builds a leaderboard rank request from a LeaderboardFilter. Call checks that the filter is valid
 * and decides the rate value. It then assembles the attributes and picks either the leg or the
 * race event before constructing the request.
 */
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetLeaderboardRank : RequestBase<ResponseGetLeaderboardRank>
    {
        /// <summary>
        /// 2 × 60 = 120. This is the rate value used unless a refresh is requested or forced.
        /// </summary>
        public const float CallRateS = 2 * 60;

        public RequestGetLeaderboardRank(string eventName, System.Action<ResponseGetLeaderboardRank> callback,float callRate,
            System.Action<ResponseGetLeaderboardRank> RCErrorHandler = null, System.Action<ResponseGetLeaderboardRank> GSErrorHandler = null,
            params GameSparksAttribute[] attributes)
            : base(eventName, callback, callRate, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetLeaderboardRank Call(System.Action<ResponseGetLeaderboardRank> callback,
            LeaderboardFilter filter,
            System.Action<ResponseGetLeaderboardRank> RCErrorHandler = null,
            System.Action<ResponseGetLeaderboardRank> GSErrorHandler = null, bool shouldRefresh = false)
        {

            // When the filter is invalid, no request is built. The RC error handler, if one is
            // given, receives an empty ResponseGetLeaderboardRank, and the caller gets null, so
            // callers must check the result for null.
            if (!filter.IsValid)
            {
                Debug.LogWarning("LeaderboardRankFilter is not valid: " + filter.ToString());
                if (RCErrorHandler != null) RCErrorHandler(new ResponseGetLeaderboardRank());
                return null;
            }
            // Always refresh friends leaderboards
            if (filter.partition == LeaderboardPartition.friends) shouldRefresh = true;

            List<GameSparksAttribute> attributeList = new List<GameSparksAttribute>
            {
               new GameSparksAttribute("race_id", filter.raceId),
               new GameSparksAttribute("value", filter.value),
               new GameSparksAttribute("friends", filter.friends)
            };
            // A record filter always sends leg 1, and a leg-only filter sends its own legNum. A
            // filter that is neither omits leg_num and is sent to LDB_GetRaceRank instead.
            if (filter.IsRecord) attributeList.Add(new GameSparksAttribute("leg_num", 1));
            else if (filter.IsLegOnly) attributeList.Add(new GameSparksAttribute("leg_num", filter.legNum));

            // The partition is usually sent as its enum name. Only the general partition is sent
            // as its integer value.
            object partition = filter.partition.ToString();
            // hacky, but not handled by LeaderboardPartition.ToString()
            if ((int)filter.partition == (int)LeaderboardPartition.general) partition = (int)filter.partition;
            attributeList.Add(new GameSparksAttribute("partition", partition));


            // Record filters share the leg event with leg-only filters.
            string eventName = filter.IsLegOnly || filter.IsRecord ? "LDB_GetLegRank" : "LDB_GetRaceRank";

            // A refresh, whether requested or forced by the friends partition, sends 0 instead of
            // 120.
            return new RequestGetLeaderboardRank(eventName, callback, shouldRefresh ? 0 : CallRateS, 
                RCErrorHandler, GSErrorHandler, attributeList.ToArray());
        }
    }
}
