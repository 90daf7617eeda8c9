// The Unity project's content for the social, ranking and teams popups, as the host registers it.
using HubServices;
using TalriRia;
using UnityEngine;
using UnityEngine.UI;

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

            // the VSR ranking popup: its list holds one row, copied for each player
            Set(Child(bar, "BtnVSR", null, typeof(Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", "PopupVSRRanking");
            OverlayPopupVSRRanking vsr = Popup<OverlayPopupVSRRanking>(popups, "PopupVSRRanking");
            Child(Field<Transform>(vsr, "rankingListRoot").gameObject, "Row", null, typeof(RankingRow));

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
            Field<System.Collections.Generic.List<TeamMemberDisplayer>>(page, "m_membersDisplayers").Add(Child(Field<GameObject>(page, "m_contentTeam"), "Member", null, typeof(TeamMemberDisplayer)).GetComponent<TeamMemberDisplayer>());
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
            for (int i = 0; i < 3; i++)
            {
                GameObject root = Child(Field<GameObject>(news, "m_container"), "News" + i, null);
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
                return card.gameObject;
            });
            return Resources.Load<PlayerInfosPopupManager>("Prefabs/Social/PlayerInfosPopup");
        }

        /// <summary>A serialised field that holds a prefab (an asset): the blank child the stand-in gave it goes.</summary>
        static void Asset<T>(object target, string field, T prefab) where T : Component
        {
            T blank = Field<T>(target, field);
            if (blank != null) { Object.DestroyImmediate(blank.gameObject); }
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
