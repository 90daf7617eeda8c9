// Stand-in for the GameSparks SDK's request classes (the GameSparks service is gone): each fills the
// JSON object that the stand-in server reads.
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    /// <summary>Runs the server script kept for an event key, with the event's attributes.</summary>
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base(".LogEventRequest", d => new LogEventResponse(d)) { }

        public LogEventRequest SetEventKey(string eventKey) { return Set("eventKey", eventKey); }
        public LogEventRequest SetEventAttribute(string key, string value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, long value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, GSData value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, List<string> value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, List<GSData> value) { return Set(key, value); }
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest() : base(".AuthenticationRequest", d => new AuthenticationResponse(d)) { }

        public AuthenticationRequest SetUserName(string userName) { return Set("userName", userName); }
        public AuthenticationRequest SetPassword(string password) { return Set("password", password); }
    }

    /// <summary>Signs in the device's guest player (made on the device's first call).</summary>
    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest", d => new AuthenticationResponse(d))
        {
            Set("deviceId", StandIn.Server.DeviceId);
        }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        public AccountDetailsRequest() : base(".AccountDetailsRequest", d => new AccountDetailsResponse(d)) { }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base(".ChangeUserDetailsRequest", d => new ChangeUserDetailsResponse(d)) { }

        public ChangeUserDetailsRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
        public ChangeUserDetailsRequest SetOldPassword(string password) { return Set("oldPassword", password); }
        public ChangeUserDetailsRequest SetNewPassword(string password) { return Set("newPassword", password); }
    }

    public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
    {
        public PushRegistrationRequest() : base(".PushRegistrationRequest", d => new PushRegistrationResponse(d)) { }

        public PushRegistrationRequest SetPushId(string pushId) { return Set("pushId", pushId); }
    }

    public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public GooglePlayBuyGoodsRequest() : base(".GooglePlayBuyGoodsRequest", d => new BuyVirtualGoodResponse(d)) { }

        public GooglePlayBuyGoodsRequest SetSignature(string signature) { return Set("signature", signature); }
        public GooglePlayBuyGoodsRequest SetSignedData(string signedData) { return Set("signedData", signedData); }
    }

    public class IOSBuyGoodsRequest : GSTypedRequest<IOSBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public IOSBuyGoodsRequest() : base(".IOSBuyGoodsRequest", d => new BuyVirtualGoodResponse(d)) { }

        public IOSBuyGoodsRequest SetReceipt(string receipt) { return Set("receipt", receipt); }
        public IOSBuyGoodsRequest SetSandbox(bool sandbox) { return Set("sandbox", sandbox); }
    }

    /// <summary>What the two leaderboard requests share.</summary>
    public abstract class LeaderboardRequest<TRequest, TResponse> : GSTypedRequest<TRequest, TResponse>
        where TRequest : LeaderboardRequest<TRequest, TResponse>
        where TResponse : LeaderboardResponse
    {
        protected LeaderboardRequest(string requestClass, System.Func<GSData, TResponse> read) : base(requestClass, read) { }

        public TRequest SetLeaderboardShortCode(string shortCode) { return Set("leaderboardShortCode", shortCode); }
        public TRequest SetEntryCount(long count) { return Set("entryCount", count); }
        public TRequest SetIncludeFirst(long count) { return Set("includeFirst", count); }
        public TRequest SetIncludeLast(long count) { return Set("includeLast", count); }
        public TRequest SetFriendIds(List<string> ids) { return Set("friendIds", ids); }
        public TRequest SetTeamIds(List<string> ids) { return Set("teamIds", ids); }
        public TRequest SetSocial(bool social) { return Set("social", social); }
    }

    public class LeaderboardDataRequest : LeaderboardRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base(".LeaderboardDataRequest", d => new LeaderboardDataResponse(d)) { }

        public LeaderboardDataRequest SetOffset(long offset) { return Set("offset", offset); }
    }

    public class AroundMeLeaderboardRequest : LeaderboardRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest() : base(".AroundMeLeaderboardRequest", d => new AroundMeLeaderboardResponse(d)) { }
    }
}
