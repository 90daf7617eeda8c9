/*
 * Turns three kinds of GameSparks responses (a leaderboard, an around-me leaderboard and a
 * log-event reply) into one ranking object. The object holds a main list, optional first and last
 * slices, VSR data and a last leg. Each From* method builds fresh lists, converts entries one by
 * one through a LeaderboardItem converter, then records no error, sets IsValid and returns itself
 * so calls can be chained. LastRank and MainRange read whatever lists the most recent From* call
 * left behind.
 */
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Services.GameSparks;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// Response result structure from a GameSparks Leaderboard request.
    /// </summary>
    public class ResponseGetLeaderboard : ResponseBase<ResponseGetLeaderboard>
    {
        /// <summary>
        /// Main ranking list; MainRange reads its first and last entries, and every From* method
        /// replaces it with a new list.
        /// </summary>
        public List<LeaderboardItem> leaderboard = new List<LeaderboardItem>();
        /// <summary>
        /// Extra slices of the ranking that a response may carry beside the main list; each stays
        /// empty when the response has none.
        /// </summary>
        public List<LeaderboardItem> first = new List<LeaderboardItem>();
        /// <summary>
        /// LastRank reads the final entry of this list.
        /// </summary>
        public List<LeaderboardItem> last = new List<LeaderboardItem>();
        public DataVSRInfos vsr = new DataVSRInfos();
        /// <summary>
        /// Keeps its default until FromDataLeaderBoard finds a non-empty "lastLeg" list;
        /// FromDefault puts it back.
        /// </summary>
        public VSRLegHistory lastLeg = default;

        public ResponseGetLeaderboard() : base("scriptData", true)
        {

        }
        #region public methods

        /// <summary>
        /// Rank of the final entry in last, e.g. entries ranked 98, 99, 100 give 100; null when
        /// last is null or empty.
        /// </summary>
        public long? LastRank { get => (last != null && last.Count > 0)? (long?)last[last.Count - 1].rank : (long?)null; }

        public Vector2? MainRange {
            // Puts the first entry's rank in x and the last entry's rank in y, e.g. ranks 11 to 20
            // give (11, 20), so it is a true range only when the list is in rank order; null when
            // the list is null or empty.
            get => (leaderboard != null && leaderboard.Count > 0)? (Vector2?)new Vector2(leaderboard[0].rank, leaderboard[leaderboard.Count - 1].rank) : (Vector2?)null;
        }

        /// <summary>
        /// Resets the main list, VSR data and last leg; first and last keep whatever they held.
        /// </summary>
        public override ResponseGetLeaderboard FromDefault()
        {
            leaderboard = new List<LeaderboardItem>();
            vsr = new DataVSRInfos();
            lastLeg = default(VSRLegHistory);
            return this;
        }

        /// <summary>
        /// Rebuilds all three lists in response order through FromLeaderboardData; a null section
        /// leaves its list empty rather than null.
        /// </summary>
        public ResponseGetLeaderboard FromDataLeaderBoard(LeaderboardDataResponse response)
        {
            leaderboard = new List<LeaderboardItem>();

            first = new List<LeaderboardItem>();
            last = new List<LeaderboardItem>();

            if (response.Data != null)
            {
                foreach (LeaderboardDataResponse._LeaderboardData i1 in response.Data)
                {
                    LeaderboardItem item = new LeaderboardItem().FromLeaderboardData(i1);
                    leaderboard.Add(item);
                }
            }

            if (response.First != null)
            {
                foreach (LeaderboardDataResponse._LeaderboardData i1 in response.First)
                {
                    LeaderboardItem item = new LeaderboardItem().FromLeaderboardData(i1);
                    first.Add(item);
                }
            }

            if (response.Last != null)
            {
                foreach (LeaderboardDataResponse._LeaderboardData i1 in response.Last)
                {
                    LeaderboardItem item = new LeaderboardItem().FromLeaderboardData(i1);
                    last.Add(item);
                }
            }

            // vsr is filled in place, not replaced, so when the key is absent the object keeps the
            // VSR data it already held.
            if (response.ScriptData.ContainsKey("vsr"))
            {
                vsr.FromGSData(response.ScriptData.GetGSData("vsr"));
            }

            if (response.ScriptData.ContainsKey("lastLeg"))
            {
                // Only the first element of the "lastLeg" list is used; a null or empty list
                // leaves lastLeg unchanged.
                List<GSData> v = response.ScriptData.GetGSDataList("lastLeg");
                if (v != null && v.Count > 0) lastLeg = new VSRLegHistory().FromGSData(v[0]);
            }

            // Nothing in this method records an error, so reaching this point always reports
            // success.
            RCError = GameSparksResponseError.MakeNoError();
            IsValid = true;
            return this;
        }

        /// <summary>
        /// Same list building as FromDataLeaderBoard but for the around-me shape; script data is
        /// not read, so vsr and lastLeg keep their previous values.
        /// </summary>
        public ResponseGetLeaderboard FromAroundMeDataLeaderBoard(AroundMeLeaderboardResponse response)
        {
            leaderboard = new List<LeaderboardItem>();
            first = new List<LeaderboardItem>();
            last = new List<LeaderboardItem>();

            if (response.Data != null)
            {
                foreach (AroundMeLeaderboardResponse._LeaderboardData i1 in response.Data)
                {
                    LeaderboardItem item = new LeaderboardItem().FromAroundMeLeaderboardData(i1);
                    leaderboard.Add(item);
                }
            }

            if (response.First != null)
            {
                foreach (AroundMeLeaderboardResponse._LeaderboardData i1 in response.First)
                {
                    LeaderboardItem item = new LeaderboardItem().FromAroundMeLeaderboardData(i1);
                    first.Add(item);
                }
            }

            if (response.Last != null)
            {
                foreach (AroundMeLeaderboardResponse._LeaderboardData i1 in response.Last)
                {
                    LeaderboardItem item = new LeaderboardItem().FromAroundMeLeaderboardData(i1);
                    last.Add(item);
                }
            }

            RCError = GameSparksResponseError.MakeNoError();
            IsValid = true;
            return this;
        }

        /// <summary>
        /// Fills only the main list, from the "data" list in the event's script data, with each
        /// entry converted by LeaderboardItem.FromGSData; first and last end up empty.
        /// </summary>
        public ResponseGetLeaderboard FromLogEventResponse(LogEventResponse response)
        {
            leaderboard = new List<LeaderboardItem>();

            first = new List<LeaderboardItem>();
            last = new List<LeaderboardItem>();

            if (response.ScriptData.ContainsKey("data"))
            {
                List<GSData> dataResponse = response.ScriptData.GetGSDataList("data");
                if (dataResponse.Count > 0)
                {
                    foreach (GSData dataResponseItem in dataResponse)
                    {
                        LeaderboardItem item = new LeaderboardItem().FromGSData(dataResponseItem);
                        leaderboard.Add(item);
                    }
                }
            }

            RCError = GameSparksResponseError.MakeNoError();
            IsValid = true;

            return this;
        }
        #endregion

        /// <summary>
        /// The main list is always printed, one bracketed entry per line; the First and Last
        /// sections appear only when those lists have entries.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strb = new StringBuilder("Leaderboard : ")
                .AppendFormat(", VSR: {0}", vsr.ToString())
                .AppendFormat(", Last leg: {0}", lastLeg.ToString())
                .Append("\nGeneral ranking: ");
            foreach (LeaderboardItem item in leaderboard) strb.AppendFormat("\n [{0}]", item.ToString());
            if(first != null && first.Count > 0)
            {
                strb.Append("\nFirst: ");
                foreach (LeaderboardItem item in first) strb.AppendFormat("\n [{0}]", item.ToString());
            }
            if (last != null && last.Count > 0)
            {
                strb.Append("\nLast: ");
                foreach (LeaderboardItem item in last) strb.AppendFormat("\n [{0}]", item.ToString());
            }
            return strb.ToString();
        }
    }   
}
