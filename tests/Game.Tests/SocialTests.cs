using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>SOCIAL, RANK and TEAMS: the social popup, rankings and teams, from the host's boot.</summary>
    public class SocialTests
    {
        const string Social = "Popups/PopupSocial";

        [Fact]
        public void SocialPopupListsFollowedPlayersAndSearchesByName()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnSocial", "wait 2");
            Assert.Equal("Rival", Play.Shown(Social + "/m_container/Player/ModelNameLabel"));
            Assert.Equal("Maud\u00A0Mistral", Play.Shown(Social + "/m_container/Player(Clone)/ModelNameLabel"));

            // under three letters the game does not search: no one is listed
            play.Do("type " + Social + "/m_container/m_searchField/input Ri", "click " + Social + "/m_container/m_searchField/send", "wait 2");
            Assert.Null(Play.Shown(Social + "/m_container/Player"));

            play.Do("type " + Social + "/m_container/m_searchField/input Riv", "click " + Social + "/m_container/m_searchField/send", "wait 2");
            Assert.Equal("Rivière\u00A0Noire", Play.Shown(Social + "/m_container/Player(Clone)/ModelNameLabel"));
        }
    
        [Fact]
        public void TheBarsSearchOpensTheSocialPopupOnThePlayersFound()
        {
            var play = new Play();
            play.Login();
            const string Search = "Popups/SocialBar/SearchUser";
            // Enter searches only just after typing
            play.Do("type " + Search + "/input Riv", "wait 6", "key Return", "wait 2");
            Assert.Equal("Riv", Play.Shown(Search + "/input"));
            play.Do("click " + Search + "/search", "wait 2");
            Assert.Equal("Rivi\u00E8re\u00A0Noire", Play.Shown(Social + "/m_container/Player(Clone)/ModelNameLabel"));
            Assert.Equal("", Play.Shown(Search + "/input"));
        }

        [Fact]
        public void VsrRankingShowsMyLevelPointsRankAndTheTopList()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnVSR", "wait 3");
            const string Vsr = "Popups/PopupVSRRanking";
            Assert.Equal("3rd", Play.Shown(Vsr + "/m_container/currentRank"));
            Assert.Equal("1 250", Play.Shown(Vsr + "/m_container/currentPoints"));
            Assert.Equal("2", Play.Shown(Vsr + "/m_container/VSRSlider/currentLevel"));
            Assert.Equal("La Rochelle - Gustavia", Play.Shown(Vsr + "/m_container/lastRaceName"));
            Assert.Equal("Maud Mistral", Play.Shown(Vsr + "/m_container/rankingListRoot/Row/userName"));
            Assert.Equal("+350", Play.Shown(Vsr + "/m_container/rankingListRoot/Row(Clone)/pointsDelta"));
        }
    
        const string TeamSearch = "Popups/Teams/m_panelSearch";

        [Fact]
        public void TeamSearchListsTeamsPagesAndOpensOne()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3");
            Assert.Equal("Trade Winds", Play.Shown(TeamSearch + "/Results/Team_0/m_labelName"));
            Assert.Equal("Restricted", Play.Shown(TeamSearch + "/Results/Team_1/m_labelAccessType"));

            // no page before the first; the server tells there is a next one
            play.Do("click " + TeamSearch + "/prev", "wait 2");
            Assert.Equal("Page 1", Play.Shown(TeamSearch + "/m_labelPage"));
            play.Do("type " + TeamSearch + "/input winds", "click " + TeamSearch + "/next", "wait 2");
            Assert.Equal("Page 2", Play.Shown(TeamSearch + "/m_labelPage"));

            play.Do("click " + TeamSearch + "/Results/Team_0", "wait 2");
            Assert.Null(Play.Shown(TeamSearch));
            Assert.Equal("Trade Winds", Play.Shown("Popups/Teams/m_panelTeam/m_labelTeamName"));
        }

        [Fact]
        public void TeamPageShowsItsDetailsAndMembers()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3", "click " + TeamSearch + "/Results/Team_0", "wait 2");
            const string Page = "Popups/Teams/m_panelTeam";
            Assert.Equal("Open to every sailor who likes long downwind legs.", Play.Shown(Page + "/m_labelTeamDesc"));
            Assert.Equal("2 / 50", Play.Shown(Page + "/m_labelNumMembers"));
            Assert.Equal("Rival", Play.Shown(Page + "/m_contentTeam/Member_0/m_labelName"));
            Assert.Equal("Coach", Play.Shown(Page + "/m_contentTeam/Member_0/m_labelRole"));
            Assert.Equal("5", Play.Shown(Page + "/m_contentTeam/Member_1/m_labelVSRLevel"));
        }
    
        [Fact]
        public void NewsTickerShowsTheNewestNewsAndThePopupReadsThem()
        {
            var play = new Play();
            play.Login();
            Assert.Equal("The fleet left La Rochelle: follow the leaders from the lobby.", Play.Shown("Lobby/NewsTicker/m_labelNews"));
            Assert.Equal("2", Play.Shown("Lobby/BtnNews/Badge/m_label"));

            play.Do("click Lobby/BtnNews", "wait 2");
            Assert.Equal("Start!", Play.Shown("Lobby/PopupNews/m_container/News0/Title"));
            Assert.Equal("Atlantic Crossing", Play.Shown("Lobby/PopupNews/m_container/News1/Title"));
            Assert.Null(Play.Shown("Lobby/PopupNews/m_container/News2"));
            Assert.Null(Play.Shown("Lobby/BtnNews/Badge"));
        }
    
        const string Conversation = "Popups/PopupChat/m_container/ViewFriendChat";

        /// <summary>The conversations listed (the list may stand behind an open conversation).</summary>
        static ChatButtonSelectUser[] Rows()
        {
            return Commands.Resolve("Popups/PopupChat").GetComponentsInChildren<ChatButtonSelectUser>(true).Where(row => row.gameObject.activeSelf && row.transform.parent.name == "rootConversationsList").ToArray();
        }

        static string[] Names()
        {
            return Rows().Select(row => row.ModelNameLabel.text.Replace("\u00A0", " ")).ToArray();
        }

        static ChatButtonSelectUser Row(string name)
        {
            return Rows().First(row => row.ModelNameLabel.text == name.Replace(" ", "\u00A0"));
        }

        /// <summary>The texts of the message boxes shown in a chat view (the private conversation by default).</summary>
        static string[] Messages(string view = Conversation)
        {
            return Commands.Resolve(view).GetComponentsInChildren<SocialMessageBox>().Select(box => Commands.Shown(box.transform.Find("m_textLabel").gameObject)).ToArray();
        }

        [Fact]
        public void ChatListsSortsReadsAndSendsPrivateMessagesAndGetsThemLive()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnChat", "wait 3");
            Assert.Equal(new[] { "Community Team", "Maud Mistral", "Noah Gale", "Rival" }, Names());
            Assert.True(Row("Rival").UnreadGameobject.activeSelf);
            Assert.False(Row("Maud Mistral").UnreadGameobject.activeSelf);
            play.Do("click Popups/PopupChat/m_container/OrderDate", "wait 1");
            Assert.Equal(new[] { "Community Team", "Rival", "Noah Gale", "Maud Mistral" }, Names());

            Input.Click(Row("Rival").gameObject);
            play.Do("wait 3");
            Assert.Equal("Rival", Play.Shown(Conversation.Replace("ViewFriendChat", "ViewFriendChatPlayerInfoModel") + "/ModelNameLabel"));
            Assert.Contains("Fair winds for the Atlantic Crossing!", Messages());

            // an empty message is not sent
            int shown = Messages().Length;
            play.Do("type " + Conversation + "/m_inputFieldChatPersonnal/input ", "click " + Conversation + "/m_inputFieldChatPersonnal/send", "wait 2");
            Assert.Equal(shown, Messages().Length);
            play.Do("type " + Conversation + "/m_inputFieldChatPersonnal/input Rounding the Azores now.", "click " + Conversation + "/m_inputFieldChatPersonnal/send", "wait 2");
            Assert.Equal("Rounding the Azores now.", Messages().Last());

            // a message pushed by the server marks its conversation unread
            play.Do("push " + Services.GameSparks.MessagesManager.MessagePush + " {\"id\":\"0000000000000000000000a1\",\"displayName\":\"Maud Mistral\",\"msg\":\"Hello\"}", "wait 1");
            Assert.True(Row("Maud Mistral").UnreadGameobject.activeSelf);
        }

        [Fact]
        public void TheChatsUnreadCountRisesByOneAMessageAfterTheListIsSorted()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnChat", "wait 3");
            int unread = -1;
            Object.FindObjectOfType<OverlayPopupChat>().OnNbUnreadActualized += n => unread = n;
            string push = "push " + Services.GameSparks.MessagesManager.MessagePush + " {\"id\":\"0000000000000000000000a1\",\"displayName\":\"Maud Mistral\",\"msg\":";
            play.Do(push + "\"Hello\"}", "wait 1");
            int first = unread;
            // the list sorted twice between two messages: the unread count goes up by one
            play.Do("click Popups/PopupChat/m_container/OrderName", "wait 1", "click Popups/PopupChat/m_container/OrderDate", "wait 1", push + "\"Hello again\"}", "wait 1");
            Assert.Equal(first + 1, unread);
        }

        [Fact]
        public void JoinAPrivateTeamWithItsKeyThenLeaveIt()
        {
            var play = new Play();
            play.Login();
            const string Page = "Popups/Teams/m_panelTeam";
            const string Access = Page + "/m_contentAccess";
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3", "click " + TeamSearch + "/Results/Team_1", "wait 2", "click " + Page + "/Join/m_buttonJoin", "wait 1");
            Assert.Equal("Please provide the access key to join 'Night Watch'", Play.Shown(Access + "/m_labelAccessSubtitle"));

            // a key of under three letters cannot be sent; a wrong one is refused
            Assert.Contains("nothing to click", play.Do("type " + Access + "/key nw", "wait 0.2", "click " + Access + "/m_accessValidator/validate"));
            play.Do("type " + Access + "/key wrongkey", "wait 0.2", "click " + Access + "/m_accessValidator/validate", "wait 2");
            Assert.Null(Game.Instance.PlayerDetails.team);

            play.Do("type " + Access + "/key nightwatch", "wait 0.2", "click " + Access + "/m_accessValidator/validate", "wait 3");
            Assert.Equal("Night Watch", Game.Instance.PlayerDetails.team.Name);
            Assert.Null(Play.Shown(Page + "/Join"));

            // the server now counts the player in the crew (the team's page after his joining) and says so: he may leave it
            // (the game asks a team again after its call rate, 1 s of the clock)
            System.Threading.Thread.Sleep(2000);
            Notice(play, Services.GameSparks.MessagesManager.TeamJoin, "000000000000000000000001");
            play.Do("wait 3");
            Assert.Equal("2 / 50", Play.Shown(Page + "/m_labelNumMembers"));
            play.Do("click " + Page + "/Quit/m_btnMain", "wait 0.5", "click " + Page + "/Quit/m_btnConfirm", "wait 3");
            Assert.Null(Game.Instance.PlayerDetails.team);
            Assert.Equal("Trade Winds", Play.Shown(TeamSearch + "/Results/Team_0/m_labelName"));
        }
    
        [Fact]
        public void CreateATeamThenModifyIt()
        {
            var play = new Play();
            play.Login();
            const string Create = "Popups/Teams/m_panelCreate";
            // no team yet: the team tab offers to create one
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3", "click Popups/Teams/TabTeam", "wait 3");
            Assert.Equal("Create", Play.Shown(Create + "/m_validationButtonLabel"));
            // its emblem, chosen in the emblems' popup (the index's second)
            Assert.Equal("", play.Do("click " + Create + "/m_emblemIcon", "wait 2", "click " + Create + "/m_popupEmblems/m_container/Emblem(Clone)", "wait 1"));
            Assert.Null(Play.Shown(Create + "/m_popupEmblems/m_container"));
            // a private team asks for its key
            Assert.Null(Play.Shown(Create + "/m_accessKeyContainer/key"));
            Assert.Equal("", play.Do("click " + Create + "/m_typeDropdown", "click " + Create + "/m_typeDropdown/DropdownList/Restricted", "type " + Create + "/m_accessKeyContainer/key breezekey"));

            // a name of under three letters cannot be sent
            play.Do("type " + Create + "/name SB", "wait 0.2", "click " + Create + "/Validator/validate", "wait 2");
            Assert.Null(Game.Instance.PlayerDetails.team);
            play.Do("type " + Create + "/name Sea Breeze", "type " + Create + "/description Sailing for fun.", "wait 0.2", "click " + Create + "/Validator/validate", "wait 3");
            Assert.Equal("Sea Breeze", Game.Instance.PlayerDetails.team.Name);
            Assert.Equal("Sea Breeze", Play.Shown("Popups/Teams/m_panelTeam/m_labelTeamName"));
            Assert.Equal("compass", Commands.Resolve("Popups/Teams/m_panelTeam/m_emblemIcon").GetComponent<TeamEmblemLoader>().CurrentTag);
            Assert.NotNull(Play.Shown("Popups/Teams/m_panelTeam/m_emblemIcon/m_emblemIcon"));
            Assert.Equal("breezekey", Play.Shown("Popups/Teams/m_panelTeam/AccessKey/m_labelAccessKey"));

            // its owner modifies it in the same panel, filled with the team's details
            play.Do("click Popups/Teams/m_panelTeam/Modify/m_buttonModify", "wait 3");
            Assert.Equal("Modify", Play.Shown(Create + "/m_validationButtonLabel"));
            Assert.Equal("Sailing for fun.", Play.Shown(Create + "/description/Text"));
            play.Do("type " + Create + "/description Sailing for fun, all year round.", "wait 0.2", "click " + Create + "/Validator/validate", "wait 3");
            Assert.False(TeamsScreen.Instance.EditMode);
            Assert.Null(Play.Shown(Create));
            Assert.Equal("Sea Breeze", Play.Shown("Popups/Teams/m_panelTeam/m_labelTeamName"));
        }

        [Fact]
        public void HallOfFameTabShowsItsPanelInPlaceOfTheSearch()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3", "click Popups/Teams/TabHallOfFame", "wait 1");
            Assert.NotNull(Play.Shown("Popups/Teams/m_panelHallOfFame"));
            Assert.Null(Play.Shown(TeamSearch));
        }
    
        [Fact]
        public void CoachMakesAMemberCoachAndBansAnotherOnTheServersNotices()
        {
            var play = new Play();
            play.Login();
            const string Create = "Popups/Teams/m_panelCreate", Page = "Popups/Teams/m_panelTeam", Bubble = Page + "/Bubble";
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3", "click Popups/Teams/TabTeam", "wait 3");
            play.Do("type " + Create + "/name Sea Breeze", "wait 0.2", "click " + Create + "/Validator/validate", "wait 3");

            // two sailors join the crew: the server says so, and the page shows them
            const string Team = "Team_Get.team_id=team0000000000000000000c.json", Me = "\"level\": 2 } } }";
            const string Maud = ", { \"id\": \"0000000000000000000000a1\", \"displayName\": \"Maud Mistral\", \"role\": \"member\" }";
            const string Noah = ", { \"id\": \"0000000000000000000000a2\", \"displayName\": \"Noah Gale\", \"role\": \"member\" }";
            using (new ServerWorld(Team, Me, Me + Maud + Noah))
            {
                Notice(play, Services.GameSparks.MessagesManager.TeamJoin, "0000000000000000000000a2");
                play.Do("wait 3");
                Assert.Equal("3 / 50", Play.Shown(Page + "/m_labelNumMembers"));
                play.Do("click " + Page + "/m_contentTeam/Member_1", "wait 0.2");
                Assert.Equal("Maud Mistral", Play.Shown(Page + "/m_contentTeam/Member_1/m_labelName"));
                play.Do("click " + Bubble + "/m_buttonsGroupMakeCoach/m_btnMain", "wait 0.2", "click " + Bubble + "/m_buttonsGroupMakeCoach/m_btnConfirm", "wait 3");
            }
            using (new ServerWorld(Team, Me, Me + Maud.Replace("\"member\"", "\"cocoach\"") + Noah))
            {
                Notice(play, Services.GameSparks.MessagesManager.TeamPromote, "0000000000000000000000a1");
                play.Do("wait 3");
                Assert.Equal("Co-coach", Play.Shown(Page + "/m_contentTeam/Member_1/m_labelRole"));
                play.Do("click " + Page + "/m_contentTeam/Member_2", "wait 0.2", "click " + Bubble + "/m_buttonsGroupKickOut/m_btnMain", "wait 0.2", "click " + Bubble + "/m_buttonsGroupKickOut/m_btnConfirm", "wait 3");
            }
            using (new ServerWorld(Team, Me, Me + Maud.Replace("\"member\"", "\"cocoach\"")))
            {
                Notice(play, Services.GameSparks.MessagesManager.TeamBan, "0000000000000000000000a2");
                play.Do("wait 3");
                Assert.Equal("2 / 50", Play.Shown(Page + "/m_labelNumMembers"));
            }
        }

        /// <summary>A team notice pushed by the server about a player.</summary>
        static void Notice(Play play, string extCode, string playerId)
        {
            play.Do("push " + extCode + " {\"playerId\":\"" + playerId + "\",\"template\":\"" + extCode + "\",\"data\":{\"who\":\"" + playerId + "\"}}");
        }
    
        [Fact]
        public void NotificationsGiftSendsTheCodeThenValidatesItForCredits()
        {
            var play = new Play();
            play.Login();
            const string Gift = "Popups/PopupNotifGift/m_container";
            int permanent = Game.Instance.PermanentCredits;
            play.Do("click Popups/SocialBar/BtnNotifGift", "wait 1", "click " + Gift + "/m_content1/BtnEnable", "wait 1");
            Assert.NotNull(Play.Shown(Gift + "/m_content2"));
            // the player goes to the phone's settings (the game asks the server to send the code), then comes back
            play.Do("focus off", "wait 1", "focus on", "click " + Gift + "/BtnClose", "wait 1");

            // a wrong code (not the one sent) is refused: the popup closes with an error
            StateInLobby.receiviedNotifGift = "AAAA";
            play.Do("click Popups/SocialBar/BtnNotifGift", "wait 2");
            Assert.Null(Play.Shown(Gift));
            Assert.Equal("An error occurred", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelMain"));
            Assert.Equal(permanent, Game.Instance.PermanentCredits);

            // the code the notification brought gives the credits
            StateInLobby.receiviedNotifGift = "K7Q2";
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 1", "click Popups/SocialBar/BtnNotifGift", "wait 2");
            Assert.NotNull(Play.Shown(Gift + "/m_content4"));
            Assert.Equal(100, Game.Instance.PermanentCredits);
            Assert.True(Game.Instance.PlayerDetails.gotNotificationsCredits);
        }
    
        [Fact]
        public void TeamChatIsReadAndWrittenByTheCrew()
        {
            var play = new Play();
            const string Team = "Popups/PopupChat/m_container/ViewTeamChat";
            // a crew member of Trade Winds
            using (new ServerWorld("AccountDetailsRequest.json", "\"scriptData\": {", "\"scriptData\": { \"team\": { \"id\": \"team0000000000000000000a\", \"name\": \"Trade Winds\" },"))
            {
                play.Login();
                play.Do("click Popups/SocialBar/BtnChat", "wait 3", "click Popups/PopupChat/m_container/m_toggleGroup/Team", "wait 2");
                Assert.Equal(new[] { "Crew, we route south of the Azores high.", "Maud Mistral joined the team", "Aye, south it is." }, Messages(Team));

                // each message sent comes back to the crew, the sender too, pushed by the server, in the order sent
                foreach (string text in new[] { "Reefing before the squall", "Tacking at the buoy" })
                {
                    play.Do("type " + Team + "/m_inputFieldChatTeam/input " + text, "click " + Team + "/m_inputFieldChatTeam/send", "wait 1");
                }
                Assert.Equal(new[] { "Reefing before the squall", "Tacking at the buoy" }, Messages(Team).Skip(3));
                Assert.Equal("Skipper", Commands.Shown(Commands.Resolve(Team).GetComponentsInChildren<SocialMessageBox>().Last().transform.Find("m_nameLabel").gameObject));
                // an empty message is not sent (no message comes back)
                play.Do("type " + Team + "/m_inputFieldChatTeam/input", "click " + Team + "/m_inputFieldChatTeam/send", "wait 1");
                Assert.Equal(5, Messages(Team).Length);
            }
        }
    
        [Fact]
        public void ShareTakesAScreenshotWithoutTheTopBarAndHandsItToTheDevice()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnShare", "wait 1");
            ShareManager share = Object.FindObjectOfType<ShareManager>();
            Texture preview = Scenes.Field<UnityEngine.UI.RawImage>(share, "m_preview").texture;
            Assert.Equal(Screen.width, preview.width);
            Assert.NotNull(Play.Shown("Popups/SocialBar"));   // shown again once the screenshot is taken

            play.Do("click ShareCanvas(Clone)/m_buttonShare", "wait 1");
            string file = System.IO.Path.Combine(Application.persistentDataPath, "share_screenshot.png");
            Assert.Equal("file://" + file, Application.LastOpenedURL);
            Assert.True(System.IO.File.Exists(file));
            Assert.Null(Play.Shown("ShareCanvas(Clone)"));
        }
    
        [Fact]
        public void AvatarsShowTheCommunityImageAndTheDefaultForAPlayerWithoutOne()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnChat", "wait 3");
            AvatarMarker community = Row("Community Team").GetComponentInChildren<AvatarMarker>();
            AvatarMarker rival = Row("Rival").GetComponentInChildren<AvatarMarker>();
            Assert.True(community.IsLoaded);
            Assert.Equal(48, community.GetComponent<UnityEngine.UI.Image>().overrideSprite.texture.width);
            Assert.True(rival.IsLoaded);
            Assert.Equal(AvatarHandler.DEFAULT_AVATAR, rival.GetComponent<UnityEngine.UI.Image>().overrideSprite);
        }

        /// <summary>Runs command lines and checks that the game sent the server nothing for them.</summary>
        static void SendsNothing(Play play, params string[] lines)
        {
            int sent = GameSparks.StandIn.Server.RequestsReceived;
            play.Do(lines);
            Assert.Equal(sent, GameSparks.StandIn.Server.RequestsReceived);
        }

        [Fact]
        public void PlayerCardShowsThePlayerAndUnfollowsThenFollowsHim()
        {
            var play = new Play();
            play.Login();
            const string Card = Social + "/PlayerInfosPopup(Clone)/container/m_rootContainer", Friend = Card + "/friendBtn";
            play.Do("click Popups/SocialBar/BtnSocial", "wait 2", "click " + Social + "/m_container/Player", "wait 3");
            Assert.Equal("Rival", Play.Shown(Card + "/normalBoatName"));
            Assert.Equal("12th", Play.Shown(Card + "/VSRSlider/currentRank"));
            Assert.Equal("3", Play.Shown(Card + "/VSRSlider/currentLevel"));

            // a first tap only arms the button: the player is still followed
            SendsNothing(play, "click " + Friend + "/ButtonUnfriendIcon", "wait 1");
            play.Do("click " + Friend + "/ButtonUnfriendIcon", "wait 2");
            Assert.Equal("You no longer follow this player", Play.Shown(Friend + "/messageText"));
            Assert.Equal("Maud\u00A0Mistral", Play.Shown(Social + "/m_container/Player/ModelNameLabel"));

            play.Do("click " + Friend + "/ButtonFriendIcon", "wait 1", "click " + Friend + "/ButtonFriendIcon", "wait 2");
            Assert.Equal("You follow this player", Play.Shown(Friend + "/messageText"));
            Assert.NotNull(Play.Shown(Friend + "/ButtonUnfriendIcon"));
            Assert.Equal("Rival", Play.Shown(Social + "/m_container/Player(Clone)/ModelNameLabel"));
        }
    
        [Fact]
        public void RaceRankingShowsPartitionsMyRowAndOpensAPlayersCard()
        {
            Play play = RaceTests.EnterRace();
            const string Ranking = "Popups/PopupRanking";
            play.Do("click Popups/SocialBar/BtnRanking", "wait 3");
            Assert.Equal("Maud Mistral", Play.Shown(Ranking + "/m_container/topRoot/Row/userName"));
            Assert.Equal("+ 24.8 nm", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)#2/time"));
            Assert.Equal("212.", Play.Shown(Ranking + "/m_container/aroundMeRoot/Row/position"));

            // no team, and a team ranking only once the race's ranking is final: its selector does nothing
            SendsNothing(play, "click " + Ranking + "/m_container/Partitions/team", "wait 2");

            play.Do("click " + Ranking + "/m_container/Partitions/country", "wait 3");
            Assert.Equal("France", Play.Shown(Ranking + "/m_container/rankingTitle"));
            Assert.Equal("2.", Play.Shown(Ranking + "/m_container/aroundMeRoot/Row/position"));
            Assert.Equal("Skipper", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)/userName"));

            // my club's gaps, then my friends' from their own leader (not from the club's)
            play.Do("click " + Ranking + "/m_container/Partitions/club", "wait 3");
            Assert.Equal("+ 110.3 nm", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)/time"));
            play.Do("click " + Ranking + "/m_container/Partitions/friends", "wait 3");
            Assert.Equal("+ 24.8 nm", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)/time"));
            Assert.Equal("+ 170.1 nm", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)#2/time"));

            // the players found by the text searched
            play.Do("type " + Ranking + "/m_container/searchInput/input Maud", "click " + Ranking + "/m_container/searchInput/send", "wait 2");
            Assert.Equal("Maud\u00A0Mistral", Play.Shown(Ranking + "/m_container/searchButton/Player/ModelNameLabel"));
            Assert.Null(Play.Shown(Ranking + "/m_container/searchButton/Player#2"));
            play.Do("type " + Ranking + "/m_container/searchInput/input Riv", "click " + Ranking + "/m_container/searchInput/send", "wait 2");
            Assert.Equal("Rivi\u00E8re\u00A0Noire", Play.Shown(Ranking + "/m_container/searchButton/Player#2/ModelNameLabel"));

            play.Do("click " + Ranking + "/m_container/Partitions/world", "wait 3", "click " + Ranking + "/m_container/topRoot/Row(Clone)/seeUserButton", "wait 3");
            // the card of the row's player: his rank in this leg, his VSR rank, his boat's figures
            const string Card = Ranking + "/PlayerInfosPopup(Clone)/container/m_rootContainer";
            Assert.Equal("Noah Gale", Play.Shown(Card + "/normalBoatName"));
            Assert.Equal("2", Play.Shown(Card + "/legRanking"));
            Assert.Equal("8th", Play.Shown(Card + "/VSRSlider/currentRank"));
            Assert.Equal("13.9 Kts", Play.Shown(Card + "/sliderManager/slider/speedSlide/speedLabel"));
            play.Do("click " + Ranking + "/m_container/aroundMeRoot/Row/seeUserButton", "wait 3");
            Assert.Equal("Skipper", Play.Shown(Card + "/normalBoatName"));
        }

        [Fact]
        public void ARaceOnItsSecondLegRanksTheLegOrTheWholeRace()
        {
            const string Ranking = "Popups/PopupRanking";
            var play = new Play();
            play.Login();
            // the Celtic Tour on its second leg: the leg ranked by the distance to go (me 48th), the whole race by the legs' times (me 35th)
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#7/m_button", "wait 20", "click Popups/SocialBar/BtnRanking", "wait 3");
            Assert.Equal("48.", Play.Shown(Ranking + "/m_container/aroundMeRoot/Row/position"));
            play.Do("click " + Ranking + "/m_container/racelegGameObject/legRaceSlider/m_buttonSecondChoice", "wait 3");
            Assert.Equal("01d 00h 00m 00s", Play.Shown(Ranking + "/m_container/topRoot/Row/time"));
            Assert.Equal("35.", Play.Shown(Ranking + "/m_container/aroundMeRoot/Row/position"));
        }

        [Fact]
        public void APastLegsRankingShowsItsSkippersTimesAndSwitchesToTheWholeRace()
        {
            var play = new Play();
            play.Login();
            const string Ranking = "Popups/PopupRanking", Slider = Ranking + "/m_container/racelegGameObject/legRaceSlider";
            // the first leg of a race of two legs, from the history
            play.Do("click Lobby/BtnLegHistory", "wait 2", "click Popups/PopupLegHistory/m_container/listContent/listRoot/RaceHistory(Clone)/BtnFullRanking", "wait 4");
            Assert.Equal("Noah Gale", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)/userName"));
            Assert.Equal("01d 02h 00m 00s", Play.Shown(Ranking + "/m_container/topRoot/Row/time"));
            Assert.Equal("15m 00s", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)/time"));

            play.Do("click " + Slider + "/m_buttonSecondChoice", "wait 3");
            Assert.Equal("Noah Gale", Play.Shown(Ranking + "/m_container/topRoot/Row/userName"));
            Assert.Equal("03d 03h 15m 00s", Play.Shown(Ranking + "/m_container/topRoot/Row/time"));
            Assert.Equal("01h 15m 00s", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)#2/time"));

            play.Do("click " + Slider + "/m_buttonFirstChoice", "wait 3");
            Assert.Equal("Maud Mistral", Play.Shown(Ranking + "/m_container/topRoot/Row/userName"));

            // its next page, then back to my rank's page (my row below the list); my friends' ranking
            play.Do("click " + Ranking + "/m_container/paginator/nextPageBtn", "wait 3");
            Assert.Equal("201.", Play.Shown(Ranking + "/m_container/topRoot/Row/position"));
            Assert.Equal("30.", Play.Shown(Ranking + "/m_container/aroundMeRoot/Row/position"));
            play.Do("click " + Ranking + "/m_container/focusMeBtn", "wait 3");
            Assert.Equal("Page 1 / 3", Play.Shown(Ranking + "/m_container/paginator/pageNumberLabel"));
            play.Do("click " + Ranking + "/m_container/Partitions/friends", "wait 3");
            Assert.Equal("Rival", Play.Shown(Ranking + "/m_container/topRoot/Row(Clone)/userName"));
        }
    
        /// <summary>Race 1 sailed as a record: its final ranking gives each skipper's best attempt (its duration, in ms).</summary>
        static ServerWorld RecordRace()
        {
            const string Ranking = "LDB_GetLegRank.json";
            return new ServerWorld("Leg_GetList.json", "\"state\": \"racing\",\n      \"raceType\": \"classic\"", "\"state\": \"racing\",\n      \"raceType\": \"record\"",
                Ranking, "\"rank\": 1, \"distance\": 2950.4, \"date\": 0", "\"rank\": 1, \"distance\": 0, \"date\": 795600000",
                Ranking, "\"rank\": 2, \"distance\": 2961.8, \"date\": 0", "\"rank\": 2, \"distance\": 0, \"date\": 799200000",
                Ranking, "\"rank\": 3, \"distance\": 2975.2, \"date\": 0", "\"rank\": 3, \"distance\": 0, \"date\": 802805000",
                Ranking, "\"rank\": 212, \"distance\": 3120.5, \"date\": 0", "\"rank\": 212, \"distance\": 0, \"date\": 864000000");
        }

        [Fact]
        public void RecordRankingShowsTheFinalRankingByPartition()
        {
            using (RecordRace())
            {
                Play play = RaceTests.EnterRace();
                const string Records = "Popups/PopupRankingRecords";
                // the current attempt has not reached a gate yet: no ranking
                play.Do("click Popups/SocialBar/BtnRanking", "wait 3");
                Assert.Equal("Your ranking in the current attempt is not available yet.\\nIt will be once you'll reach the first gate.", Play.Shown(Records + "/m_container/m_waitingLabel"));
                Assert.Null(Play.Shown(Records + "/m_container/m_contentRoot/Row"));

                play.Do("click " + Records + "/m_container/m_slider", "wait 3");
                Assert.Equal("Total time", Play.Shown(Records + "/m_container/m_unitsLabel"));
                Assert.Equal("Maud Mistral", Play.Shown(Records + "/m_container/m_contentRoot/Row/userName"));
                // behind the best attempt by an hour; my own attempt in full
                Assert.Equal("01h 00m 00s", Play.Shown(Records + "/m_container/m_contentRoot/Row(Clone)/time"));
                Assert.Equal("10d 00h 00m 00s", Play.Shown(Records + "/m_container/m_myRow/time"));

                play.Do("click " + Records + "/m_container/Partitions/country", "wait 3");
                Assert.Equal("Country", Play.Shown(Records + "/m_container/m_rankingTitle"));
                Assert.Equal("Skipper", Play.Shown(Records + "/m_container/m_contentRoot/Row(Clone)/userName"));
            }
        }
    }
}
