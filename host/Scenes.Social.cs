// The Unity project's content for the social, ranking and teams popups, as the host registers it.
using HubServices;
using TalriRia;
using UnityEngine;
using UnityEngine.UI;
using LeaderboardPartition = Services.GameSparks.LeaderboardPartition;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsSocial(GameObject popups)
        {
            // the lobby's top-bar buttons of these popups (they live with the popup manager, across scenes)
            GameObject bar = Child(popups, "SocialBar", null);
            Set(Child(bar, "BtnSocial", null, typeof(Button), typeof(CanvasGroup), typeof(BtnSocial)).GetComponent<BtnSocial>(), "popupTag", "PopupSocial");

            // the social popup: followed / followers / blocked tabs, the search field, a row template
            OverlayPopupSocial social = Popup<OverlayPopupSocial>(popups, "PopupSocial");
            Tabs(Field<TogglesGroup>(social, "m_tabs"), "Followed", "Followers", "Blocked");
            SearchField(Field<SocialButtonSearchField>(social, "m_searchField"));
            PlayerRow(Field<ChatButtonSelectUser>(social, "m_rowTemplate"));
            Asset(social, "m_playerInfosPopupPrefab", PlayerCardPrefab());
            AllInside(social);
            // the bar's player search: the social popup opens on the players found
            SearchUserView searchUser = Child(bar, "SearchUser", null, typeof(SearchUserView)).GetComponent<SearchUserView>();
            Field<InputField>(searchUser, "searchInput").gameObject.name = "input";
            Field<ButtonScaleOnMouse>(searchUser, "searchValidationButton").gameObject.name = "search";

            // the chat popup: conversations (sorted, paged), a private conversation, the team chat
            Set(Child(bar, "BtnChat", null, typeof(Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", "PopupChat");
            Chat(Popup<OverlayPopupChat>(popups, "PopupChat"));
            Singleton<CommunityMessagesManager>(Obj("CommunityMessagesManager", null));
            // the server's pushed messages (chat, team notices) reach the popups through it; it lasts as they do
            Singleton<Services.GameSparks.MessagesManager>(Child(popups, "MessagesManager", null));

            // the notifications gift: turn the notifications on (the code comes by a notification), then the credits
            Set(Child(bar, "BtnNotifGift", null, typeof(Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", "PopupNotifGift");
            OverlayPopupNotifGift gift = Popup<OverlayPopupNotifGift>(popups, "PopupNotifGift");
            Inside(gift, "m_content1", "m_content2", "m_content3", "m_content4");
            GameObject enable = Child(Field<GameObject>(gift, "m_content1"), "BtnEnable", null, typeof(Button));
            OnClick(enable, gift.SendCode);
            OnClick(enable, gift.OpenNotificationSettings);
            OnClick(enable, gift.GoToContent2);
            OnClick(Child(Field<GameObject>(gift, "m_container"), "BtnClose", null, typeof(Button)), gift.Close);

            // sharing a screenshot (the top bar hidden from it): the share canvas shows it, the device's share sheet takes it
            Engine.RegisterPrefab("Prefabs/GUI/Misc/ShareCanvas", () => Obj("ShareCanvas", null, typeof(ShareManager)));
            BtnFBShare share = Child(bar, "BtnShare", null, typeof(Button), typeof(BtnFBShare)).GetComponent<BtnFBShare>();
            share.shareMode = BtnFBShare.ShareMode.SCREENSHOT;
            Set(share, "toHideWhenPopup", new[] { bar });
            OnClick(share.gameObject, share.OnFBShare);

            // the VSR ranking popup: its list holds one row, copied for each player
            Set(Child(bar, "BtnVSR", null, typeof(Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", "PopupVSRRanking");
            OverlayPopupVSRRanking vsr = Popup<OverlayPopupVSRRanking>(popups, "PopupVSRRanking");
            Child(Field<Transform>(vsr, "rankingListRoot").gameObject, "Row", null, typeof(RankingRow));
            AllInside(vsr);

            RaceRanking(popups, bar, social);
            RecordRanking(popups, social);

            // the teams screen (search, hall of fame, the player's team), shown by its top-bar button
            GameObject teams = Child(popups, "Teams", null);
            teams.SetActive(false);
            TeamsScreen screen = Singleton<TeamsScreen>(teams);
            Set(screen, "m_tabs", Toggles(teams, "TabSearch", "TabHallOfFame", "TabTeam"));
            OnClick(Child(bar, "BtnTeams", null, typeof(Button)), () => teams.SetActive(true));
            OnClick(Child(teams, "BtnClose", null, typeof(Button)), () => teams.SetActive(false));
            TeamsScreenPanelSearch search = Field<TeamsScreenPanelSearch>(screen, "m_panelSearch");
            Field<InputField>(search, "m_searchInput").gameObject.name = "input";
            Field<ButtonScaleOnMouse>(search, "m_btnSearch").gameObject.name = "search";
            Field<ButtonScaleOnMouse>(search, "m_btnPageNext").gameObject.name = "next";
            Field<ButtonScaleOnMouse>(search, "m_btnPagePrev").gameObject.name = "prev";
            GameObject found = Child(search.gameObject, "Results", null);
            TeamDisplayer team = Child(found, "Team", null, typeof(ButtonScaleOnMouse), typeof(TeamDisplayer)).GetComponent<TeamDisplayer>();
            Set(team, "m_button", team.GetComponent<ButtonScaleOnMouse>());
            Field<System.Collections.Generic.List<TeamDisplayer>>(search, "m_teamDisplayers").Add(team);
            TeamsScreenPanelTeam page = Field<TeamsScreenPanelTeam>(screen, "m_panelTeam");
            // the page's sections that the game shows or hides as a whole: each control in its container
            foreach (string section in new[] { "m_buttonJoin", "m_buttonModify", "m_labelRank", "m_labelAccessKey", "m_buttonView" })
            {
                GameObject container = Child(page.gameObject, section.Substring(section.StartsWith("m_button") ? 8 : 7), null);
                Field<Component>(page, section).transform.SetParent(container.transform, false);
            }
            // the bubble of a member: make him coach, ban him
            GameObject bubble = Field<GameObject>(page, "m_bubbleGo");
            bubble.name = "Bubble";
            Field<ButtonsGroupConfirmation>(page, "m_buttonsGroupMakeCoach").transform.SetParent(bubble.transform, false);
            Field<ButtonsGroupConfirmation>(page, "m_buttonsGroupKickOut").transform.SetParent(bubble.transform, false);
            Field<ButtonsGroupConfirmation>(page, "m_buttonsGroupQuit").gameObject.name = "Quit";
            Field<ButtonsGroupConfirmation>(page, "m_buttonsGroupDrop").gameObject.name = "Disband";
            // the access key form of a private team
            GameObject access = Field<GameObject>(page, "m_contentAccess");
            UIValidator validator = Field<UIValidator>(page, "m_accessValidator");
            InputField key = Field<InputField>(page, "m_inputAccessKey");
            key.gameObject.name = "key";
            key.transform.SetParent(access.transform, false);
            validator.transform.SetParent(access.transform, false);
            Field<Text>(page, "m_labelAccessSubtitle").transform.SetParent(access.transform, false);
            Field<ButtonScaleOnMouse>(page, "m_buttonAccessCancel").transform.SetParent(access.transform, false);
            Set(validator, "m_fields", new[] { key });
            Field<ButtonScaleOnMouse>(validator, "m_btnValidation").gameObject.name = "validate";
            // a refused key shakes its field; the page's members scroll
            ErrorShake(page, "m_joinErrorFeedback", key.gameObject);
            Field<ScrollRect>(Field<ScrollBehavior>(page, "m_scrollBehavior"), "m_scrollRect").content = (RectTransform)Field<GameObject>(page, "m_contentTeam").transform;
            TeamCreation(Field<TeamsScreenPanelCreate>(screen, "m_panelCreate"));
            Field<System.Collections.Generic.List<TeamMemberDisplayer>>(page, "m_membersDisplayers").Add(Child(Field<GameObject>(page, "m_contentTeam"), "Member", null, typeof(TeamMemberDisplayer)).GetComponent<TeamMemberDisplayer>());
        }

        /// <summary>
        /// The race ranking: its button (it opens the ranking of the race sailed), the popup with a selector per partition,
        /// the leg/race choice, pages, my row (and its button that shows my rank's page), the champion's row, the search and the card of a player.
        /// </summary>
        static void RaceRanking(GameObject popups, GameObject bar, OverlayPopupSocial social)
        {
            Child(bar, "BtnRanking", null, typeof(Button), typeof(BtnRaceRanking));
            OverlayPopupRanking ranking = Popup<OverlayPopupRanking>(popups, "PopupRanking");
            // the ranking slides in each time it opens (a row's card opens once it is in place)
            MoveUIElementTo slideIn = Field<GameObject>(ranking, "m_container").AddComponent<MoveUIElementTo>();
            Set(slideIn, "m_autoPlay", true);
            Set(slideIn, "m_shouldRemoveComponentOnFinished", false);
            Asset<MoveUIElementTo>(slideIn, "m_chainedAnim", null);
            slideIn.gameObject.SetActive(false);
            Asset(ranking, "m_popupSocial", social);
            Asset(ranking, "playerInfosPopupPrefab", PlayerCardPrefab());
            Child(Field<Transform>(ranking, "topRoot").gameObject, "Row", null, typeof(RankingRow));
            Child(Field<Transform>(ranking, "aroundMeRoot").gameObject, "Row", null, typeof(RankingRow));
            // leg / whole race (a race of several legs): the slider in its container, a button per choice, or a tap on the slider
            ToggleSlider legRace = Field<ToggleSlider>(ranking, "legRaceSlider");
            Under(Field<GameObject>(ranking, "racelegGameObject"), legRace);
            Persistent(Field<ButtonScaleOnMouse>(legRace, "m_buttonFirstChoice"), legRace, "ForceFirstdChoice", null);
            Persistent(Field<ButtonScaleOnMouse>(legRace, "m_buttonSecondChoice"), legRace, "ForceSecondChoice", null);
            legRace.gameObject.AddComponent<ButtonScaleOnMouse>();
            var partitions = new[] { LeaderboardPartition.world, LeaderboardPartition.country, LeaderboardPartition.region, LeaderboardPartition.town, LeaderboardPartition.club, LeaderboardPartition.friends, LeaderboardPartition.team, LeaderboardPartition.branding_id };
            ToggleScaleWithIcon[] toggles = Toggles(Child(Field<GameObject>(ranking, "m_container"), "Partitions", null), System.Array.ConvertAll(partitions, p => p.ToString()));
            Set(ranking, "partitionSelectors", System.Array.ConvertAll(partitions, p => new PartitionSelector { selectorButton = toggles[System.Array.IndexOf(partitions, p)], selectorPartition = p }));
            Field<ButtonScaleOnMouse>(ranking, "previousPageBtn").transform.SetParent(Field<GameObject>(ranking, "paginator").transform, false);
            Field<ButtonScaleOnMouse>(ranking, "nextPageBtn").transform.SetParent(Field<GameObject>(ranking, "paginator").transform, false);
            Field<Text>(ranking, "pageNumberLabel").transform.SetParent(Field<GameObject>(ranking, "paginator").transform, false);
            Persistent(Field<ButtonScaleOnMouse>(ranking, "focusMeBtn"), ranking, "FocusOnMe", null);
            SearchField(Field<SocialButtonSearchField>(ranking, "searchInput"));
            var found = new ChatButtonSelectUser[3];
            for (int i = 0; i < found.Length; i++)
            {
                found[i] = Child(Field<GameObject>(ranking, "searchButton"), "Found", null, typeof(ChatButtonSelectUser)).GetComponent<ChatButtonSelectUser>();
                PlayerRow(found[i]);
                found[i].gameObject.SetActive(false);
            }
            Set(ranking, "searchResults", found);
            AllInside(ranking);
        }

        /// <summary>
        /// The record race's ranking (the race button opens it in a record race): current attempt or final, a selector per
        /// partition, my row, the rows copied per player, the card of a player.
        /// </summary>
        static void RecordRanking(GameObject popups, OverlayPopupSocial social)
        {
            OverlayPopupRankingRecords records = Popup<OverlayPopupRankingRecords>(popups, "PopupRankingRecords");
            Asset(records, "m_popupSocial", social);
            // current attempt / final: a tap on the slider switches them
            Field<ToggleSlider>(records, "m_slider").gameObject.AddComponent<ButtonScaleOnMouse>();
            Asset(records, "m_playerInfosPopupPrefab", PlayerCardPrefab());
            Child(Field<Transform>(records, "m_contentRoot").gameObject, "Row", null, typeof(RankingRow));
            Field<Text>(records, "m_attemptCurrentOrLastTimeLabel").transform.SetParent(Child(records.gameObject, "Attempt", null).transform, false);
            var partitions = new[] { LeaderboardPartition.world, LeaderboardPartition.country, LeaderboardPartition.region, LeaderboardPartition.town, LeaderboardPartition.club, LeaderboardPartition.friends, LeaderboardPartition.gs };
            ToggleScaleWithIcon[] toggles = Toggles(Child(records.gameObject, "Partitions", null), System.Array.ConvertAll(partitions, p => p.ToString()));
            Set(Field<RecordToggles>(records, "m_toggles"), "m_selectors", System.Array.ConvertAll(partitions, p => new PartitionSelector { selectorButton = toggles[System.Array.IndexOf(partitions, p)], selectorPartition = p }));
            AllInside(records);
        }

        static void Chat(OverlayPopupChat chat)
        {
            Tabs(Field<TogglesGroup>(chat, "m_toggleGroup"), "Personal", "Team");
            SearchField(Field<SocialButtonSearchField>(chat, "m_inputFieldChatPersonnal"));
            SearchField(Field<SocialButtonSearchField>(chat, "m_inputFieldChatTeam"));
            // each list stands in its view; the order buttons show their state by their image's colour
            Field<GameObject>(chat, "rootConversationsList").transform.SetParent(Field<GameObject>(chat, "ViewFriendGeneral").transform, false);
            Field<GameObject>(chat, "rootChatPersoList").transform.SetParent(Field<GameObject>(chat, "ViewFriendChat").transform, false);
            Field<GameObject>(chat, "rootChatTeamList").transform.SetParent(Field<GameObject>(chat, "ViewTeamChat").transform, false);
            Field<SocialButtonSearchField>(chat, "m_inputFieldChatPersonnal").transform.SetParent(Field<GameObject>(chat, "ViewFriendChat").transform, false);
            Field<SocialButtonSearchField>(chat, "m_inputFieldChatTeam").transform.SetParent(Field<GameObject>(chat, "ViewTeamChat").transform, false);
            Asset(chat, "m_personalMessageInputCanvasGroup", Field<SocialButtonSearchField>(chat, "m_inputFieldChatPersonnal").gameObject.AddComponent<CanvasGroup>());
            foreach (string order in new[] { "Name", "Date", "Unread" })
            {
                Field<GameObject>(chat, "m_rootBtnOrder" + order).AddComponent<Image>();
                Field<ButtonScaleOnMouse>(chat, "m_scaleMouseBtnOrder" + order).gameObject.name = "Order" + order;
            }
            Child(Field<ChatButtonSelectUser>(chat, "ViewFriendChatPlayerInfoModel").gameObject, "Avatar", null, typeof(AvatarMarker));
            Asset(chat, "playerInfosModelPrefab", ChatPrefab("Conversation", () =>
            {
                ChatButtonSelectUser row = Obj("Conversation", null, typeof(ChatButtonSelectUser)).GetComponent<ChatButtonSelectUser>();
                PlayerRow(row);
                row.gameObject.name = "Conversation";
                Child(row.gameObject, "Avatar", null, typeof(AvatarMarker));
                return row.gameObject;
            }).GetComponent<ChatButtonSelectUser>());
            // the message boxes: mine, the other's, the team's, and the system's (mine, the other's, an invitation)
            Asset(chat, "chatPlayerModelPrefab", MessageBox("MessageMine", false, false, false));
            Asset(chat, "chatOtherModelPrefab", MessageBox("MessageOther", true, false, false));
            Asset(chat, "chatTeamModelPrefab", MessageBox("MessageTeam", false, false, false));
            Asset(chat, "chatSystemModelPrefab", MessageBox("MessageSystem", false, true, false));
            Asset(chat, "m_chatSystemPlayerPrefab", MessageBox("MessageSystemMine", false, true, false));
            Asset(chat, "m_chatSystemOtherPrefab", MessageBox("MessageSystemOther", true, true, false));
            Asset(chat, "m_chatSystemModelInvitePrefab", MessageBox("MessageInvite", false, true, true));
            AllInside(chat);
        }

        /// <summary>The create/modify panel: name, description and access key fields (each shown by its Text), the validation.</summary>
        static void TeamCreation(TeamsScreenPanelCreate create)
        {
            // the blank objects the stand-in gave the form's fields make way for the scene's
            var blank = Scenes.Field<TeamsScreenPanelCreate.InputsData>(create, "m_inputsData");
            foreach (Component c in new Component[] { blank.LabelTeam, blank.LabelDescription, blank.LabelAccessKey, blank.InputFieldTeam, blank.InputFieldDescription, blank.InputFieldAccessKey, blank.Validator })
            {
                if (c != null) { Object.DestroyImmediate(c.gameObject); }
            }
            var inputs = new TeamsScreenPanelCreate.InputsData();
            InputField Field(GameObject parent, string name)
            {
                InputField input = Child(parent, name, null, typeof(InputField)).GetComponent<InputField>();
                input.textComponent = Child(input.gameObject, "Text", null, typeof(Text)).GetComponent<Text>();
                return input;
            }
            inputs.InputFieldTeam = Field(create.gameObject, "name");
            inputs.InputFieldDescription = Field(create.gameObject, "description");
            inputs.InputFieldAccessKey = Field(Scenes.Field<GameObject>(create, "m_accessKeyContainer"), "key");
            inputs.LabelTeam = inputs.InputFieldTeam.textComponent;
            inputs.LabelDescription = inputs.InputFieldDescription.textComponent;
            inputs.LabelAccessKey = inputs.InputFieldAccessKey.textComponent;
            inputs.Validator = Child(create.gameObject, "Validator", null, typeof(UIValidator)).GetComponent<UIValidator>();
            Set(inputs.Validator, "m_fields", new[] { inputs.InputFieldTeam });
            Scenes.Field<ButtonScaleOnMouse>(inputs.Validator, "m_btnValidation").gameObject.name = "validate";
            Set(create, "m_inputsData", inputs);
            Set(create, "m_buttonsShowPopupEmblems", new[] { Scenes.Field<TeamEmblemLoader>(create, "m_emblemIcon").gameObject.AddComponent<ButtonScaleOnMouse>() });
            // the emblems' popup: a blank emblem image in its container, which the game copies for each emblem; tapped, it is chosen
            TeamPopupEscutcheon emblems = Scenes.Field<TeamPopupEscutcheon>(create, "m_popupEmblems");
            GameObject container = Scenes.Field<GameObject>(emblems, "m_container");
            TeamEmblemLoader emblem = Child(container, "Emblem", null, typeof(ButtonScaleOnMouse), typeof(TeamEmblemLoader)).GetComponent<TeamEmblemLoader>();
            Own(emblem, "m_button", emblem.GetComponent<ButtonScaleOnMouse>());
            Scenes.Field<System.Collections.Generic.List<TeamEmblemLoader>>(emblems, "m_emblems").Add(emblem);
            container.SetActive(false);
            Scenes.Field<ButtonScaleOnMouse>(create, "m_buttonCancel").transform.SetParent(Scenes.Field<GameObject>(create, "m_buttonCancelContainer").transform, false);
        }

        static GameObject ChatPrefab(string name, System.Func<GameObject> build)
        {
            Engine.RegisterPrefab("Prefabs/Chat/" + name, build);
            return Resources.Load<GameObject>("Prefabs/Chat/" + name);
        }

        static GameObject MessageBox(string name, bool isOther, bool isSystem, bool isInvite)
        {
            return ChatPrefab(name, () =>
            {
                SocialMessageBox box = Obj(name, null, typeof(SocialMessageBox)).GetComponent<SocialMessageBox>();
                Set(box, "m_isOther", isOther);
                Set(box, "m_isSystem", isSystem);
                Set(box, "m_isInvite", isInvite);
                return box.gameObject;
            });
        }

        /// <summary>
        /// The lobby scene's news: the news button with its unread badge, the news popup (three rows) and the
        /// news ticker. The popup asks the news when it starts, so it stands in the lobby (after the login),
        /// not with the popup manager of the Loading scene; the Lobby scene calls this on its root.
        /// </summary>
        public static void LobbyNews(GameObject lobby)
        {
            BtnNews btnNews = Child(lobby, "BtnNews", null, typeof(Button), typeof(BtnNews)).GetComponent<BtnNews>();
            Set(btnNews, "popupTag", "PopupNews");
            Set(btnNews, "m_enableForSceneSocial", false);
            OverlayPopupNews news = Popup<OverlayPopupNews>(lobby, "PopupNews");
            Asset(news, "m_buttonNews", Child(btnNews.gameObject, "Badge", null, typeof(BtnNotif)).GetComponent<BtnNotif>());
            var rows = Field<System.Collections.Generic.List<OverlayPopupNews.NewsRow>>(news, "m_rows");
            // the rows stand in the popup's container, hidden until the news is opened
            GameObject container = Inside(news);
            for (int i = 0; i < 3; i++)
            {
                GameObject root = Child(container, "News" + i, null);
                rows.Add(new OverlayPopupNews.NewsRow
                {
                    Root = root,
                    Title = Child(root, "Title", null, typeof(Text)).GetComponent<Text>(),
                    Message = Child(root, "Message", null, typeof(Text)).GetComponent<Text>(),
                    Date = Child(root, "Date", null, typeof(Text)).GetComponent<Text>(),
                });
            }
            NewsBannerAnim ticker = Singleton<NewsBannerAnim>(Child(lobby, "NewsTicker", null));
            Field<Text>(ticker, "m_labelNews").gameObject.AddComponent<ContentSizeFitter>();
            Field<GameObject>(ticker, "m_container").AddComponent<ButtonScaleOnMouse>();
        }

        /// <summary>Toggles, one child each.</summary>
        static ToggleScaleWithIcon[] Toggles(GameObject parent, params string[] names)
        {
            var toggles = new ToggleScaleWithIcon[names.Length];
            for (int i = 0; i < names.Length; i++) { toggles[i] = Child(parent, names[i], null, typeof(ToggleScaleWithIcon)).GetComponent<ToggleScaleWithIcon>(); }
            return toggles;
        }

        /// <summary>The player card prefab (PlayerInfosPopup): outside a race it has no map grid to centre.</summary>
        static PlayerInfosPopupManager PlayerCardPrefab()
        {
            Engine.RegisterPrefab("Prefabs/Social/PlayerInfosPopup", () =>
            {
                PlayerInfosPopupManager card = Obj("PlayerInfosPopup", "PopupPlayerInfos", typeof(PlayerInfosPopupManager)).GetComponent<PlayerInfosPopupManager>();
                Asset<MapDisplayGrid>(card, "grid", null);
                // the button that shows the player's boat on the map belongs to this card
                Asset(Field<BtnTargetPlayer>(card, "m_btnTargetPlayer"), "m_parentPlayerInfosPopup", card);
                // the sailing figures' slider: a point for each figure (TWA, wind, speed, distances, time, position)
                RectSliderManager slider = Field<RectSliderManager>(card, "sliderManager");
                Set(slider, "sliderPoints", Toggles(slider.gameObject, "TWA", "Wind", "Speed", "ToGo", "FromStart", "Time", "Position"));
                // each figure's label stands in its own slide, which the card hides when the figure is unknown
                foreach (string label in new[] { "twaLabel", "windLabel", "speedLabel", "distUntilArrived", "distFromStart", "timeLabel", "posLabel" })
                {
                    Field<Text>(card, label).transform.SetParent(Child(Field<RectTransform>(slider, "slider").gameObject, label.Replace("Label", "") + "Slide", null).transform, false);
                }
                // follow / unfollow: each icon is tapped once to arm it, once more to confirm
                BtnFriendAddRemove friend = Field<GameObject>(card, "friendBtn").AddComponent<BtnFriendAddRemove>();
                foreach (string icon in new[] { "ButtonFriendIcon", "ButtonUnfriendIcon" }) { Set(Field<ToggleScaleWithIcon>(friend, icon), "m_numPhases", 3); }
                // chat with the player (in a race): the social popup opened on him
                GameObject chat = Field<GameObject>(card, "chatBtn");
                chat.AddComponent<Button>();
                chat.AddComponent<CanvasGroup>();
                Set(chat.AddComponent<BtnSocial>(), "popupTag", "PopupSocial");
                PlayerCardButtons(card);
                PlayerCardOptions(card);
                // every part in the card's content, hidden until a player's card is set up, in its frame, which its opening shows and its closing hides
                GameObject content = AllInside(card, Field<GameObject>(card, "m_rootContainer")), frame = Field<GameObject>(card, "container");
                frame.transform.SetParent(card.transform, false);
                content.transform.SetParent(frame.transform, false);
                // the viewer button's script stays on the card's root: the game starts the way to the viewer on it once the card has closed
                ChangeStateToViewer viewer = Field<ChangeStateToViewer>(card, "buttonViewer");
                viewer.transform.SetParent(card.transform, false);
                Under(content, Field<GameObject>(viewer, "buttonContainer").transform, Field<Component>(viewer, "bump"));
                return card.gameObject;
            });
            return Resources.Load<PlayerInfosPopupManager>("Prefabs/Social/PlayerInfosPopup");
        }

        /// <summary>A serialised field that holds a prefab (an asset): the blank child the stand-in gave it goes.</summary>
        static void Asset<T>(object target, string field, T prefab) where T : Object
        {
            Object blank = Field<T>(target, field);
            if (blank is Component c) { blank = c.gameObject; }
            if (blank != null) { Object.DestroyImmediate(blank); }
            Set(target, field, prefab);
        }

        /// <summary>A tabs group's toggles, one child each.</summary>
        static void Tabs(TogglesGroup group, params string[] names)
        {
            Set(group, "m_toggles", Toggles(group.gameObject, names));
        }

        /// <summary>A text field with its send button, named "input" and "send".</summary>
        static void SearchField(SocialButtonSearchField field)
        {
            Field<InputField>(field, "m_inputField").gameObject.name = "input";
            Field<ButtonScaleOnMouse>(field, "m_button").gameObject.name = "send";
        }

        /// <summary>A player row: its name label, an avatar.</summary>
        static void PlayerRow(ChatButtonSelectUser row)
        {
            row.gameObject.name = "Player";
            if (row.GetComponent<ButtonScaleOnMouse>() == null) { row.ButtonScaleListener = row.gameObject.AddComponent<ButtonScaleOnMouse>(); }
        }
    }
}
