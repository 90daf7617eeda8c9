// The Unity project's content for the lobby (race list, race details, entering a race, schedule, history, preparation, skins, free packs) and the maintenance screen, as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterLobby()
        {
            // a race card of the list, as the prefab holds it (its sponsor sits in the card's horizontal layout; its title and its skippers take turns)
            Engine.RegisterPrefab("Prefabs/Lobby/RaceLauncherButton", () =>
            {
                RaceLauncherButton card = Obj("RaceLauncherButton", null, typeof(HorizontalLayoutGroup), typeof(RaceLauncherButton)).GetComponent<RaceLauncherButton>();
                Field<Text>(card, "m_RaceTitle").gameObject.AddComponent<AlphaUIElementBackAndForth>();
                Set(Field<Text>(card, "m_PlayerNumTitle").gameObject.AddComponent<AlphaUIElementBackAndForth>(), "m_isShownFirst", false);
                return card.gameObject;
            });
            Engine.RegisterScene("Lobby", () =>
            {
                GameObject lobby = Obj("Lobby", null);
                LobbyBranding(lobby);
                LobbyTopBar(lobby);
                LobbyLoginButton(lobby.transform.Find("TopBar").gameObject);
                GameObject list = Child(lobby, "RaceList", null, typeof(RaceListView));
                LobbyField(list.GetComponent<RaceListView>(), "raceLauncherPrefab", Resources.Load<GameObject>("Prefabs/Lobby/RaceLauncherButton"));
                Child(lobby, "RaceGlobalCounter", null, typeof(RaceGlobalCounter));
                Set(Child(lobby, "BtnSchedule", null, typeof(Button), typeof(BtnSchedule)).GetComponent<BtnSchedule>(), "popupTag", "PopupSchedule");
                LobbyReducedModeButtons(lobby);
                GameObject history = Child(lobby, "BtnLegHistory", null, typeof(CanvasGroup), typeof(ButtonScaleOnMouse), typeof(LegHistoryButton));
                history.GetComponent<ButtonScaleOnMouse>().AddClickListener(history.GetComponent<LegHistoryButton>().OnClick);
                EnterRace(lobby);
                LobbyNews(lobby);
            });
            Engine.RegisterScene("Maintenance", () => { Obj("Maintenance", null, typeof(MaintenanceLocalizedText)); });
        }

        /// <summary>A guest's button to log in (hidden for a registered player): it opens the welcome popup.</summary>
        static void LobbyLoginButton(GameObject topBar)
        {
            GSLoginButton login = Child(topBar, "GSLoginButton", null, typeof(GSLoginButton)).GetComponent<GSLoginButton>();
            Child(Field<GameObject>(login, "loginButtonContainer"), "BtnLogin", null, typeof(ButtonScaleOnMouse));
        }

        /// <summary>
        /// The screen entering a race: its details, the partner code form (shaken when the code is refused), then the gift (its amount
        /// counting up, the 3D coin over it) and the boat preparation; hidden until a race is picked.
        /// </summary>
        static void EnterRace(GameObject lobby)
        {
            EnterRaceScreen screen = Singleton<EnterRaceScreen>(Child(lobby, "EnterRaceScreen", null));
            Field<GameObject>(Singleton<Credit3DDisplay>(Child(lobby, "Credit3D", null)), "m_coin").SetActive(false);
            Under(Field<GameObject>(screen, "m_contentGiftContainer"), Field<Component>(screen, "m_giftCreditsAnim"), Field<Component>(screen, "m_prepareBoatButton"));
            ErrorShake(screen, "m_partnerCodeErrorFeedback", Field<InputField>(screen, "m_inputfieldPartnerCode").gameObject);
            // the lobby's 3D boat, which the race entry and the challenge show
            LobbyField(screen, "m_boat3DDisplay", Child(lobby, "BoatPrep3D", "BoatPrep3D", typeof(Boat3DDisplay)).GetComponent<Boat3DDisplay>());
            UIValidator validator = Field<UIValidator>(screen, "m_partnerCodeUIValidator");
            Set(validator, "m_fields", new[] { Field<InputField>(screen, "m_inputfieldPartnerCode") });
            LobbyLabelBoxes(screen.gameObject);
            AllInside(screen, Field<GameObject>(screen, "m_overallContainer"));
        }

        /// <summary>A popup's close button, in the container that the popup hides.</summary>
        static void CloseButtonInside(OverlayPopupBase popup)
        {
            OnClick(Child(Field<GameObject>(popup, "m_container"), "BtnClose", null, typeof(Button)), popup.Close);
        }

        /// <summary>A popup whose parts (its fields' objects, its setups' too) all stand in its container, hidden until it shows, with its close button.</summary>
        static void LobbyAllInside(OverlayPopupBase popup)
        {
            AllInside(popup);
            CloseButtonInside(popup);
        }

        /// <summary>Each label of an object in its own box, which the game shows or hides with the label.</summary>
        static void LobbyLabelBoxes(GameObject owner)
        {
            foreach (Text label in owner.GetComponentsInChildren<Text>(true))
            {
                if (label.transform.parent != owner.transform) { continue; }
                GameObject box = Child(owner, label.name + "Box", null);
                label.transform.SetParent(box.transform, false);
            }
        }

        static void PopupsLobby(GameObject popups)
        {
            // the events of the in-game settings: a page opened by its button, its first event the one its list copies (with its access button's listener)
            GameObject events = Child(popups, "IngameSettingsEvents", null, typeof(IngameSettingsEventsManager));
            GameObject eventList = Field<Transform>(events.GetComponent<IngameSettingsEventsManager>(), "m_eventsContentContainer").gameObject;
            IngameSettingsEventDisplayer firstEvent = Child(eventList, "Event", null, typeof(IngameSettingsEventDisplayer)).GetComponent<IngameSettingsEventDisplayer>();
            GameObject loadingCircle = Field<GameObject>(firstEvent.EventImage, "m_eventImageLoadingCircleGameObject");
            Own(loadingCircle.AddComponent<AutoRotateImage>(), "m_image", loadingCircle.AddComponent<Image>());
            Child(firstEvent.gameObject, "BtnAccess", null, typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(firstEvent, "Access");
            OnClick(Child(events, "BtnClose", null, typeof(Button)), () => events.SetActive(false));
            events.SetActive(false);
            OnClick(Child(popups, "BtnIngameSettingsEvents", null, typeof(Button)), () => events.SetActive(true));
            // kept with the popups from scene to scene, it closes when the scene changes, as the screens of a scene do
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => events.SetActive(false);

            LobbyAllInside(Popup<OverlayPopupRaceInfos>(popups, "PopupRaceInfos"));
            // the invitation to prepare the boat, once a race's preparation shows: its button opens the preparation
            OverlayPopupModifyRace modify = Popup<OverlayPopupModifyRace>(popups, "PopupModifyRace");
            GameObject prepare = Child(Label(Inside(modify), "Message", "vro.app.information.racePrepBoat"), "BtnOpenBoatPrep", null, typeof(Button), typeof(BtnOpenBoatPrep));
            OnClick(prepare, modify.Close);
            LobbyAllInside(modify);
            LobbyAllInside(Popup<OverlayPopupPartnerCode>(popups, "PopupPartnerCode"));
            OverlayPopupEnterChallenge challenge = Popup<OverlayPopupEnterChallenge>(popups, "PopupEnterChallenge");
            LobbyLabelBoxes(challenge.gameObject);
            LobbyAllInside(challenge);
            OverlayPopupGuestBrandingCode guestBranding = Popup<OverlayPopupGuestBrandingCode>(popups, "PopupGuestBranding");
            OnClick(Child(guestBranding.gameObject, "BtnConnection", null, typeof(Button)), guestBranding.OnClickOnConnection);
            LobbyAllInside(guestBranding);

            // the schedule: its list holds a title and a row, the first of each, copied for the others
            OverlayPopupLegSchedule schedule = Popup<OverlayPopupLegSchedule>(popups, "PopupSchedule");
            GameObject scheduleList = Field<RectTransform>(schedule, "listRoot").gameObject;
            LobbyField(schedule, "raceScheduleTitlePrefab", Child(scheduleList, "RaceScheduleTitle", null, typeof(RaceHistoryTitle)));
            GameObject scheduleRow = Child(scheduleList, "RaceSchedule", null, typeof(RaceScheduleDisplay));
            LobbyField(scheduleRow.GetComponent<RaceScheduleDisplay>(), "VSRrank", Child(Child(scheduleRow, "VSR", null), "VSRrank", null, typeof(Text)).GetComponent<Text>());
            LobbyField(schedule, "raceSchedulePrefab", scheduleRow);
            // the scroll bar's shadow follows its value along the bar
            Slider scrollBar = Field<FakeScrollBar>(schedule, "scrollBar").GetComponent<Slider>();
            ScrollBarShadow shadow = scrollBar.gameObject.AddComponent<ScrollBarShadow>();
            Own(shadow, "m_optionalRectTransformHeightCourseToFollow", scrollBar.GetComponent<RectTransform>());
            scrollBar.onValueChanged.AddListener(shadow.OnSlideValueChange);
            Field<ButtonScaleOnMouse>(schedule, "prevPage").AddClickListener(schedule.OnPagePrevious);
            Field<ButtonScaleOnMouse>(schedule, "nextPage").AddClickListener(schedule.OnPageNext);
            LobbyList(schedule);

            // the history: the same list, each row with its multi-leg button and its full ranking button
            OverlayPopupLegHistory history = Popup<OverlayPopupLegHistory>(popups, "PopupLegHistory");
            GameObject historyList = Field<RectTransform>(history, "listRoot").gameObject;
            LobbyField(history, "raceHistoryTitlePrefab", Child(historyList, "RaceHistoryTitle", null, typeof(RaceHistoryTitle)));
            GameObject historyRow = Child(historyList, "RaceHistory", null, typeof(RaceHistoryDisplay));
            RaceHistoryDisplay row = historyRow.GetComponent<RaceHistoryDisplay>();
            LobbyField(row, "priceLevel", Child(Child(historyRow, "Price", null), "priceLevel", null, typeof(Text)).GetComponent<Text>());
            LobbyField(row, "multiLegButton", Child(historyRow, "multiLegButton", null, typeof(ToggleScaleWithIcon)));
            // the row's taps as the prefab holds them: a copied row's call the popup with the copy
            Persistent(row.multiLegButton.GetComponent<ToggleScaleWithIcon>(), history, "OnClickOnMultiLegButton", row);
            Persistent(Child(historyRow, "BtnFullRanking", null, typeof(ButtonScaleOnMouse)).GetComponent<ButtonScaleOnMouse>(), history, "OnShowFullRanking", row);
            LobbyField(history, "raceHistoryPrefab", historyRow);
            Field<ButtonScaleOnMouse>(history, "prevPage").AddClickListener(history.OnPagePrevious);
            Field<ButtonScaleOnMouse>(history, "nextPage").AddClickListener(history.OnPageNext);
            Field<MultiLegBubble>(history, "multiLegBubble").gameObject.SetActive(false);
            LobbyList(history);
        }

        /// <summary>A paged list popup: its rows in the list's content (hidden while a page loads), the page buttons at its bottom, all in its container with its close button.</summary>
        static void LobbyList(OverlayPopupBase popup)
        {
            Under(Field<GameObject>(popup, "listContent"), Field<RectTransform>(popup, "listRoot"));
            Under(Field<GameObject>(popup, "bottomContainer"), Field<Component>(popup, "prevPage"), Field<Component>(popup, "nextPage"));
            LobbyAllInside(popup);
        }

        /// <summary>A field that the scene points at an object placed elsewhere (a list's first item, a label in its box), in place of the blank child the stand-in gave it.</summary>
        static void LobbyField(Component target, string field, Object value)
        {
            Object blank = Field<Object>(target, field);
            Object.DestroyImmediate(blank is Component c ? c.gameObject : blank);
            Set(target, field, value);
        }
    }
}
