using System;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.StandIn;
using Services.GameSparks;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>The game's request/response layer (GameSparksManager, RequestBase, MessagesManager) on the stand-in server.</summary>
    public class GameSparksTests
    {
        const string Email = "skipper@example.org";
        const string Password = "Sail-2026";

        public GameSparksTests()
        {
            Engine.Reset();
            Server.Reset();
        }

        /// <summary>The manager as Game creates it; its required GameSparksUnity connects GS when it starts.</summary>
        static GameSparksManager Manager()
        {
            var manager = new GameObject("GameSparksManager").AddComponent<GameSparksManager>();
            Assert.True(Engine.RunUntil(() => GS.Available, 1f));
            return manager;
        }

        /// <summary>Signs in as GSSignIn does: one handler for the RC and the GS errors.</summary>
        static (ResponseAuthenticateUserBasic ok, ResponseAuthenticateUserBasic error) SignIn(GameSparksManager manager, string password)
        {
            ResponseAuthenticateUserBasic ok = null, error = null;
            bool answered = false;
            manager.AuthenticateUser(new GameSparksManager.AuthenticateUserData(Email, password),
                r => { ok = r; answered = true; }, r => { error = r; answered = true; }, r => { error = r; answered = true; });
            Assert.True(Engine.RunUntil(() => answered, 2f));
            return (ok, error);
        }

        [Fact]
        public void SignInWithTheRightPasswordAuthenticatesThePlayer()
        {
            string userId = Server.AddAccount(Email, Password, "Skipper");
            GameSparksManager manager = Manager();
            AuthenticationResponse announced = null;
            Action<AuthenticationResponse> listener = r => announced = r;
            GameSparksManager.OnUserAuthenticated += listener;
            try
            {
                var (ok, error) = SignIn(manager, Password);
                Assert.Null(error);
                Assert.True(ok.IsValid);
                Assert.False(ok.HasError);
                Assert.Equal(userId, ok.authResponse.UserId);
                Assert.Same(ok.authResponse, announced);
                Assert.True(GS.Authenticated);
                Assert.Equal(userId, GS.GSPlatform.UserId);
            }
            finally
            {
                GameSparksManager.OnUserAuthenticated -= listener;
            }
        }

        [Fact]
        public void SignInWithAWrongPasswordGoesToTheErrorHandler()
        {
            Server.AddAccount(Email, Password, "Skipper");
            GameSparksManager manager = Manager();
            var (ok, error) = SignIn(manager, "not-" + Password);
            Assert.Null(ok);
            Assert.False(error.IsValid);
            Assert.True(error.HasGSErrors);
            Assert.Equal("UNRECOGNISED", error.GSErrors.GetString("DETAILS"));
            Assert.Null(error.authResponse);
            Assert.False(GS.Authenticated);
        }

        [Fact]
        public void SecondCallWithinTheCallRateIsAnsweredFromTheCache()
        {
            Server.AddAccount(Email, Password, "Skipper");
            GameSparksManager manager = Manager();
            Assert.NotNull(SignIn(manager, Password).ok);
            int before = Server.RequestsReceived;

            ResponseGetYachtClubs first = null, second = null;
            manager.GetYachtClubs(r => first = r);   // Meta_GetYachtClubs: call rate one hour
            Assert.True(Engine.RunUntil(() => first != null, 2f));
            Assert.Equal(before + 1, Server.RequestsReceived);
            Assert.Equal(2, first.Data.Count);
            Assert.Equal("Royal Ocean Racing Club", first.Data[1].name);

            Engine.Run(5f);
            manager.GetYachtClubs(r => second = r);
            Assert.Same(first, second);                // answered at once, without waiting for a frame
            Engine.Run(1f);
            Assert.Equal(before + 1, Server.RequestsReceived);
        }

        [Fact]
        public void PushedTeamMessageLightsTheClosedChatsTeamUnreadSignal()
        {
            Server.AddAccount(Email, Password, "Skipper");
            GameSparksManager manager = Manager();
            Assert.NotNull(SignIn(manager, Password).ok);
            new GameObject("MessagesManager").AddComponent<MessagesManager>();
            var chat = new GameObject("OverlayPopupChat").AddComponent<OverlayPopupChat>();
            Engine.Step();
            GameSparksManager.OnUserDetailsLoaded -= chat.Init;   // Start subscribed it; the static outlives this test
            GameObject signal = chat.transform.Find("m_unreadTeamSignal").gameObject;
            signal.SetActive(false);                              // hidden while there is nothing unread
            int unread = 0;
            chat.OnNbUnreadActualized += n => unread = n;

            Server.PushScriptMessage(MessagesManager.TeamMessagePush, "{\"id\":\"mate\",\"displayName\":\"Mate\",\"msg\":\"Tack now\"}");
            Assert.True(Engine.RunUntil(() => unread > 0, 1f));
            Assert.Equal(1, unread);
            Assert.True(signal.activeSelf);
        }
    }
}
