/*
 * Describes which leaderboard to query and derives its GameSparks short code from the race, leg,
 * partition and partition value. The board kind is computed rather than stored: no positive race
 * id means the VSR board, and a positive leg number narrows a race board to a leg board. The
 * remaining fields carry paging and search options (entry count, page, offset, around-me, first
 * and last inclusion, team and searched id), with defaults set by the constructor.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace Services.GameSparks
{
    [Serializable]
    public struct LeaderboardFilter
    {
        public int raceId;
        public int legNum;
        public LeaderboardPartition partition;
        /// <summary>
        /// Substituted for &lt;value&gt; in the short code through ToString; the constructor stores
        /// a string here, defaulting to "0".
        /// </summary>
        public object value;
        public List<string> friends;

        public bool IsRecord { get; private set; }
        public string searchedId;
        public int entryCount;
        public bool aroundMe;
        public int pageId;
        public int offset;
        public int includeFirst;
        public int includeLast;
        public string teamId;

        /// <summary>
        /// Example: raceId 12 with legNum 3 gives LEG, raceId 12 with legNum 0 gives RACE, and
        /// raceId 0 gives VSR whatever legNum holds.
        /// </summary>
        public LeaderboardType type
        {
            get
            {
                var typeVal = LeaderboardType.VSR;
                if (IsValid)
                {
                    typeVal = LeaderboardType.RACE;
                    if (IsLegOnly)
                    {
                        typeVal = LeaderboardType.LEG;
                    }
                }
                return typeVal;
            }
        }

        public bool IsValid { get { return raceId > 0; } }
        public bool IsLegOnly { get { return legNum > 0; } }
        /// <summary>
        /// True for a filter built with a positive race id and the constructor's defaults, since
        /// those are leg 1 and the world partition.
        /// </summary>
        public bool IsMainRanking { get { return (IsLegOnly && partition == LeaderboardPartition.world); } }

        public string ShortCode
        {
            get
            {
                // Example: raceId 12, legNum 3, country partition and value "FR" give
                // "LDB_Leg_Country.country.FR.leg.12-3"; the world partition gives
                // "LDB_Leg_Gen.leg.12-3"; raceId 0 gives "LDB_VSR".
                string typeStr = "LDB_";
                if (type == LeaderboardType.VSR)
                {
                    typeStr += "VSR";
                }
                else
                {
                    string raceCode = string.Empty;

                    // Set first part of leaderboard shortCode
                    if (type == LeaderboardType.LEG)
                    {
                        typeStr += "Leg_";
                        raceCode = raceId + "-" + legNum;
                    }
                    else if (type == LeaderboardType.RACE)
                    {
                        typeStr += "Race_";
                        raceCode = raceId.ToString();
                    }

                    // Create the end of leaderboard shortCode based on partition filter
                    string filter = string.Empty;
                    switch (partition)
                    {
                        case LeaderboardPartition.country:
                            filter = @"Country.country.<value>.<type>.<raceCode>";
                            break;
                        case LeaderboardPartition.region:
                            filter = @"Region.<type>.<raceCode>.region.<value>";
                            break;
                        case LeaderboardPartition.town:
                            filter = @"Town.<type>.<raceCode>.town.<value>";
                            break;
                        case LeaderboardPartition.club:
                            filter = @"Club.club.<value>.<type>.<raceCode>";
                            break;
                        case LeaderboardPartition.branding_id:
                            filter = @"BrId.branding_id.<value>.<type>.<raceCode>";
                            break;
                        case LeaderboardPartition.branding_parent:
                            filter = @"BrParent.branding_parent.<value>.<type>.<raceCode>";
                            break;
                        case LeaderboardPartition.interteam:
                            // Interteam drops the Leg_/Race_ prefix and always builds a leg code,
                            // using leg 1 for race boards: raceId 12 with legNum 0 gives
                            // "LDB_Team_Leg.LAST-leg.12-1".
                            typeStr = "LDB_";
                            raceCode = raceId + "-" + (type == LeaderboardType.LEG ? legNum : 1);
                            filter = @"Team_Leg.LAST-leg.<raceCode>";
                            break;
                        case LeaderboardPartition.world:
                            filter = @"Gen.<type>.<raceCode>";
                            break;
                        default:
                            filter = @"Gen.<type>.<raceCode>";
                            break;
                    }

                    // A template without a placeholder is left unchanged by its Replace, so the
                    // world and interteam codes ignore value, but value.ToString is still
                    // evaluated.
                    filter = filter.Replace("<value>", value.ToString());
                    filter = filter.Replace("<type>", ((type == LeaderboardType.LEG) ? "leg" : "race"));
                    filter = filter.Replace("<raceCode>", raceCode);
                    typeStr += filter;
                }
                return typeStr;
            }
        }

        /// <summary>
        /// legNum defaults to 1, so a filter built from only a race id targets that race's first
        /// leg rather than the race board; pass 0 to get the race board. Paging starts at page 1,
        /// offset 0, with 50 entries.
        /// </summary>
        public LeaderboardFilter(int raceId, int legNum = 1, LeaderboardPartition partition = LeaderboardPartition.world, string value = "0", List<string> friends = null, bool isRecord = false)
        {
            this.raceId = raceId;
            this.legNum = legNum;
            this.partition = partition;
            this.value = value;
            this.friends = friends;

            IsRecord = isRecord;
            entryCount = 50;
            aroundMe = false;
            includeFirst = 0;
            includeLast = 0;
            teamId = null;
            searchedId = null;
            pageId = 1;
            offset = 0;
        }

        public override string ToString()
        {
            // Lists only race, leg, partition, value and any friends, not the paging or search
            // fields.
            var sb = new System.Text.StringBuilder("Leaderboard Rank Filter: ").Append(" Race Id: ").Append(raceId).Append(", LegNum Id: ").Append(legNum).Append(", Partition: ").Append(partition.ToString()).Append(", Value: ").Append(value);
            if (friends != null && friends.Count > 0)
                sb.Append(", Friends: ").Append(string.Join(",", friends.ToArray()));

            return sb.ToString();
        }
    }
}
