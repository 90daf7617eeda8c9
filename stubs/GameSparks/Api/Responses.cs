// Stand-in for the GameSparks SDK's response classes (the GameSparks service is gone): the fields the
// game reads, taken from the answer's JSON object.
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data) { }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData data) : base(data) { }

        public string UserId { get { return m_response.GetString("userId"); } }

        public override string ToString()
        {
            return JSONString;
        }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public AccountDetailsResponse(GSData data) : base(data) { }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        public ChangeUserDetailsResponse(GSData data) : base(data) { }
    }

    public class PushRegistrationResponse : GSTypedResponse
    {
        public PushRegistrationResponse(GSData data) : base(data) { }

        public string RegistrationId { get { return m_response.GetString("registrationId"); } }
    }

    public class BuyVirtualGoodResponse : GSTypedResponse
    {
        public BuyVirtualGoodResponse(GSData data) : base(data) { }
    }

    /// <summary>What the two leaderboard answers share: the entries asked for, the first and the last ones.</summary>
    public abstract class LeaderboardResponse : GSTypedResponse
    {
        protected LeaderboardResponse(GSData data) : base(data) { }

        /// <summary>One leaderboard entry: its JSON object, with the player's rank and ids.</summary>
        public class _LeaderboardData : GSData
        {
            public _LeaderboardData(GSData data) : base(data.BaseData) { }

            public long? Rank { get { return GetLong("rank"); } }
            public string UserId { get { return GetString("userId"); } }
            public string UserName { get { return GetString("userName"); } }
        }

        IEnumerable<_LeaderboardData> Entries(string key)
        {
            List<GSData> list = m_response.GetGSDataList(key);
            return list == null ? null : list.Select(d => new _LeaderboardData(d)).ToList();
        }

        public IEnumerable<_LeaderboardData> Data { get { return Entries("data"); } }
        public IEnumerable<_LeaderboardData> First { get { return Entries("first"); } }
        public IEnumerable<_LeaderboardData> Last { get { return Entries("last"); } }
    }

    public class LeaderboardDataResponse : LeaderboardResponse
    {
        public LeaderboardDataResponse(GSData data) : base(data) { }
    }

    public class AroundMeLeaderboardResponse : LeaderboardResponse
    {
        public AroundMeLeaderboardResponse(GSData data) : base(data) { }
    }
}
