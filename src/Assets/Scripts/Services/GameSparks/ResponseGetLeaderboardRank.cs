/*
 * Turns GameSparks script-data replies into typed leaderboard and leg-history results.
 * LeaderboardRank reads one leaderboard entry from a loosely typed dictionary and falls back to
 * zero or null for each field whose key is missing or cannot be parsed. ResponseGetLeaderboardRank
 * first checks the return code, then builds the entry list, the optional "me" and "champion"
 * entries and a leg count. ResponseGetLegHistory instead reads typed GSData from the event
 * response, mapping each "res" item to a RaceHistoryStruct. On a failed check, each response
 * returns itself unchanged from FromDefault.
 */
using GameSparks.Core;
using Services.GameSparks;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/* LeaderboardRank */
public struct LeaderboardRank
{
    /// <summary>
    /// An entry with an _id but no displayName, or the reverse, also counts as null, so ToString
    /// prints only the null marker for it.
    /// </summary>
    public bool IsNull { get => string.IsNullOrEmpty(_id)||string.IsNullOrEmpty(displayName); }
    /// <summary>
    /// Because this is a struct, the fields are cleared on the instance it is called on, and the
    /// caller receives a copy of the cleared value.
    /// </summary>
    public LeaderboardRank FromDefault()
    {
        _id = null;
        distance = 0;
        date = 0;
        time = 0;
        points = 0;
        nbLeg = 0;
        displayName = null;
        country = null;
        rank = 0;
        avatarHash = null;
        return this;
    }

    /// <summary>
    /// Every value is converted to a string before TryParse, so a number boxed as long, double or
    /// string parses the same way; a distance of 12.5 becomes "12.5" and then 12.5f.
    /// </summary>
    public LeaderboardRank FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return this.FromDefault();

        object obj;

        _id = dictRoot.TryGetValue("_id", out obj) && obj != null ? obj.ToString() : null;

        // The explicit reset covers a missing or null key, where TryParse never runs and an
        // earlier value would otherwise survive on a reused instance.
        if (!(dictRoot.TryGetValue("distance", out obj) && obj != null && float.TryParse(obj.ToString(), out distance))) distance = 0;

        // Only whole-number text parses as long, so a value that arrives as "12.0" ends up as 0
        // rather than 12.
        if (!(dictRoot.TryGetValue("date", out obj) && obj != null && long.TryParse(obj.ToString(), out date))) date = 0;
        
        if (!(dictRoot.TryGetValue("time", out obj) && obj != null && long.TryParse(obj.ToString(), out time))) time = 0;

        if (!(dictRoot.TryGetValue("points", out obj) && obj != null && long.TryParse(obj.ToString(), out points))) points = 0;

        if (!(dictRoot.TryGetValue("nbLeg", out obj) && obj != null && int.TryParse(obj.ToString(), out nbLeg))) nbLeg = 0;

        displayName = dictRoot.TryGetValue("displayName", out obj) && obj != null ? obj.ToString() : null;

        country = dictRoot.TryGetValue("country", out obj) && obj != null ? obj.ToString() : null;
        
        if (!(dictRoot.TryGetValue("rank", out obj) && obj != null && int.TryParse(obj.ToString(), out rank))) rank = 0;

        avatarHash = dictRoot.TryGetValue("avatarHash", out obj) && obj != null ? obj.ToString() : null;

        return this;
    }

    public override string ToString()
    {
        StringBuilder strb = new StringBuilder("Rank: ");

        if (IsNull)
        {
            strb.Append(" [NULL] ");
        }
        else
        {
            strb.Append("_id: ")
                .Append(_id)
                .Append(", displayName: ")
                .Append(displayName)
                .Append(", distance: ")
                .Append(distance)
                .Append(", date: ")
                .Append(date)
                .Append(", time: ")
                .Append(time)
                .Append(", points: ")
                .Append(points)
                .Append(", nbLeg: ")
                .Append(nbLeg)
                .Append(", country: ")
                .Append(country)
                .Append(", rank: ")
                .Append(rank)
                .Append(", avatarHash: ")
                .Append(avatarHash);
        }

        return strb.ToString();
    }

    public string _id;
    public float distance;
    public long date;
    public long time;
    public long points;
    public int nbLeg;
    public string displayName;
    public string country;
    public int rank;
    public string avatarHash;

    /// <summary>
    /// Integer division by 1000 treats date as milliseconds, so 1500000000123 yields 1500000000 and
    /// the remainder is dropped.
    /// </summary>
    public long FinishTimeS { get => date/1000; }
}


namespace Services.GameSparks
{
    /// <summary>
    /// Response result structure from a GameSparks Leaderboard request. (getLeaderboardRank)
    /// </summary>
    public class ResponseGetLeaderboardRank : ResponseBase<ResponseGetLeaderboardRank>
    {
        /// <summary>
        /// The list is rebuilt on each parse, while me and champion keep their earlier values when
        /// their keys are absent.
        /// </summary>
        public List<LeaderboardRank> res;
        public LeaderboardRank me;
        public LeaderboardRank champion;
        public int nbLegs;

        public ResponseGetLeaderboardRank() : base("scriptData", true)
        {

        }

        public override ResponseGetLeaderboardRank FromDefault()
        {
            UnityEngine.Debug.LogWarning("ResponseGetLeaderboardRank FromDefault");
            return this;
        }

        #region public methods
        /// <summary>
        /// When CheckRC fails, FromDefault only logs a warning, so the earlier field values and
        /// IsValid are left as they were.
        /// </summary>
        public override ResponseGetLeaderboardRank FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }
            // A fresh list is created here so that parsing twice does not add entries twice.
            res = new List<LeaderboardRank>();

            if (dictRoot.ContainsKey("res"))
            {
                var leaderboardList = dictRoot["res"] as List<object>;
                if (leaderboardList != null && leaderboardList.Count > 0)
                {
                    foreach (var leaderboardItem in leaderboardList)
                    {
                        // An item that is not a dictionary is skipped without notice, so res can
                        // hold fewer entries than the source list.
                        Dictionary<string, object> dictLeaderboardItem = leaderboardItem as Dictionary<string, object>;
                        if (dictLeaderboardItem != null)
                        {
                            // Each entry is parsed into a new temporary struct, and the value that
                            // FromJsonDict returns is the one stored.
                            var leaderboardInfos = new LeaderboardRank().FromJsonDict(dictLeaderboardItem);
                            res.Add(leaderboardInfos);
                        }
                    }
                }
            }

            if (dictRoot.ContainsKey("me"))
            {
                // If "me" is present but is not a dictionary, the earlier me value stays in place.
                Dictionary<string, object> dictMeItem = dictRoot["me"] as Dictionary<string, object>;
                if(dictMeItem != null)
                {
                    me = new LeaderboardRank().FromJsonDict(dictMeItem);
                }
            }

            if (dictRoot.ContainsKey("champion"))
            {
                Dictionary<string, object> dictChampionItem = dictRoot["champion"] as Dictionary<string, object>;
                if (dictChampionItem != null)
                {
                    champion = new LeaderboardRank().FromJsonDict(dictChampionItem);
                }
            }

            object obj;
            // Same fallback pattern as LeaderboardRank: a missing, null or non-integer nbLegs
            // becomes 0.
            if (!(dictRoot.TryGetValue("nbLegs", out obj) && obj != null && int.TryParse(obj.ToString(), out nbLegs))) nbLegs = 0;

            // This is set once the return code passes, even when none of the optional keys were
            // present.
            IsValid = true;

            return this;
        }

        public override string ToString()
        {
            StringBuilder strb = new StringBuilder("Leaderboard: ");
            // Appending the struct calls its ToString, so a null me entry shows as the null
            // marker.
            strb.Append("ME: ".Bold()).Append(me).Append(", res: ");
            // Entries are joined only by the "-- " prefix, with no separator after each one.
            if (res != null) foreach (LeaderboardRank item in res) strb.Append("-- " + item);
            strb.Append(", Nb Legs: ").Append(nbLegs);
            return strb.ToString();
        }
        #endregion public methods
    }


    // Response result structure from a GameSparks LegHistory request. (getLegHistory)
    public class ResponseGetLegHistory : ResponseBase<ResponseGetLegHistory>
    {
        public DataBoatState boatState;
        public DataBalance balance;
        public List<RaceHistoryStruct> raceList;
        public ResponseGetLegHistory() : base("scriptData", true)
        {
        }

        #region public methods
        public override ResponseGetLegHistory FromDefault()
        {
            return this;
        }

        /// <summary>
        /// Both checks must pass, the general response check first and then the return code; a
        /// failure at either point returns the instance unchanged.
        /// </summary>
        public override ResponseGetLegHistory FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
            {
                return FromDefault();
            }

            if (!CheckRC(eventResponse))
            {
                return FromDefault();
            }

            // IsValid is set only inside this branch, so a response without ScriptData comes back
            // with IsValid untouched.
            if (eventResponse.ScriptData != null)
            {
                List<GSData> g = eventResponse.ScriptData.GetGSDataList("res");
                // A fresh list replaces any earlier race list rather than adding to it.
                raceList = new List<RaceHistoryStruct>();
                foreach(GSData d in g)
                {
                    RaceHistoryStruct r = new RaceHistoryStruct();
                    r.legName = d.GetString("legName");
                    r.ts = d.GetLong("ts");
                    r.rank = d.GetInt("rank");
                    r.nbPlayers = d.GetInt("nbPlayers");
                    r.priceLevel = d.GetInt("priceLevel");
                    r.time = d.GetLong("time");
                    r.vsrPoints = d.GetInt("vsrPoints");
                    r.vro2 = d.GetBoolean("vro2");
                    r.multiLeg = d.GetBoolean("multiLeg");
                    // The race id and leg number sit in a nested _id object; when that object is
                    // absent, raceId and legNum keep their initial values.
                    GSData id = d.GetGSData("_id");
                    if(id != null)
                    {
                        r.raceId = id.GetInt("race_id");
                        r.legNum = id.GetInt("leg_num");
                    }
                    raceList.Add(r);
                }

                IsValid = true;
            }
            return this;
        }

        public override string ToString()
        {
            StringBuilder strb = new StringBuilder("GetLegHistory:");

            return strb.ToString();
        }
        #endregion public methods
    }
}
