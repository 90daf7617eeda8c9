/*
 * Builds and shows a player-card popup from a user card (ResponseGetUserCard) that is fetched by
 * player id, passed in directly, or copied from another popup. Every open path reaches _Open,
 * which starts two coroutines side by side: _Setup fills the header, warnings, boat, sailing,
 * social and pilot-boat panels, and _DoOpen waits on m_isSetup before it reveals the container and
 * runs the caller's callback. IsProcessing blocks new opens while a card request is pending.
 * m_currentPlayerId and IsShown let a late response be dropped once the popup has been closed or
 * pointed at another player. The popup also handles buying the pilot boat and inviting an
 * out-of-leg player to the current leg.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Event = Services.Api.Event;
using System;
using Services.GameSparks;
using Services.Api;

public class PlayerInfosPopupManager : MonoBehaviour
{
    /// <summary>
    /// Set true by OpenOrShow and false by Close; while in game, GetBoatPopupInfo drops a response
    /// that arrives while this is false.
    /// </summary>
    public bool IsShown
    {
        get;
        protected set;
    }

    public bool IsVisible
    {
        get
        {
            return container == null || !container.activeInHierarchy;
        }
    }

    /// <summary>
    /// Read from the game preferences in _Setup; the speed and distance labels use it to choose
    /// km/h and km over knots and nautical miles.
    /// </summary>
    bool isUsingMetric;

    /// <summary>
    /// Board player handed in by GetBoatPopupInfo for the next _Setup to move and select on the
    /// map; _Setup clears it once used, so a later setup never sees a stale player.
    /// </summary>
    PlayerBase player;

    /// <summary>
    /// True while LoadNewBoatPopupInfo waits for the user-card request; OpenOrShow returns false
    /// during that time, so a second request cannot start on top of the first.
    /// </summary>
    public bool IsProcessing
    {
        get;
        protected set;
    }

    [SerializeField]
    GameObject container;

    [SerializeField]
    MapDisplayGrid grid;

    [SerializeField]
    Color normalColor;

    [SerializeField]
    BtnTargetPlayer m_btnTargetPlayer;

    /// <summary>
    /// Card shown by the latest setup; FillFrom copies it into another popup, and the invite and
    /// pilot-boat purchase handlers read its ids and price.
    /// </summary>
    public ResponseGetUserCard Data
    {
        get;
        private set;
    }

    [SerializeField]
    MoveUIElementTo m_openAnim;

    Localizator loca;

    /// <summary>
    /// Set in _Setup from the card type "pilotBoat"; it keeps the social container hidden for that
    /// boat.
    /// </summary>
    bool isPiloatBoat;

    /// <summary>
    /// Computed before each setup by comparing the card id with the local player, or with the
    /// stored player details when no local player exists; it swaps in local boat and sailing data
    /// and hides the social buttons.
    /// </summary>
    bool isMyself;

    /// <summary>
    /// Set in _Setup when the card state is "stealthMode"; it replaces ranking and sailing values
    /// with the stealth text and makes Update pulse the boat image.
    /// </summary>
    bool isInStealth;

    /// <summary>
    /// Given at creation by Init; when true the chat button stays hidden.
    /// </summary>
    bool isInSocial;



    /// <summary>
    /// Cleared at the start of _Setup and by Close, and set only at the end of _Setup; _DoOpen
    /// waits on it before showing the container.
    /// </summary>
    bool m_isSetup;

    /// <summary>
    /// Id of the player most recently asked for through OpenOrShow; a response for any other id is
    /// ignored while in game.
    /// </summary>
    string m_currentPlayerId;

    private const string popupTag = "PopupPlayerInfos";

    /// <summary>
    /// Searches every object carrying the popup tag, including the component on inactive children,
    /// and returns true as soon as one reports IsVisible.
    /// </summary>
    public static bool IsAnyPopupOpen
    {
        get
        {
            var popups = GameObject.FindGameObjectsWithTag(popupTag);
            foreach (var p in popups)
            {
                var pop = p.GetComponentInChildren<PlayerInfosPopupManager>(true);
                if (pop != null && pop.IsVisible)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Instantiates the prefab under the given parent and records whether it lives in the social
    /// screen; a null prefab gives null with nothing created.
    /// </summary>
    public static PlayerInfosPopupManager Init(PlayerInfosPopupManager playerInfosPopupPrefab, Transform parentTransfrom, bool isInSocial = false)
    {
        if (playerInfosPopupPrefab != null)
        {
            PlayerInfosPopupManager popup = Instantiate(playerInfosPopupPrefab);
            // Passing false keeps the prefab's local layout values and does not hold its world
            // position, so the UI element is placed relative to its new parent.
            popup.transform.SetParent(parentTransfrom, false);
            popup.isInSocial = isInSocial;
            return popup;
        }

        return null;
    }

    /// <summary>
    /// Fills popup_to from popup_from's card and closes popup_from only inside the completion
    /// callback, so the source stays on screen until the target has been set up (and opened, when
    /// asked).
    /// </summary>
    public static void TransferData(Action callback, PlayerInfosPopupManager popup_from, PlayerInfosPopupManager popup_to, bool shouldOpen_to = true, bool shouldAnimate_to = false, bool shouldClose_from = true, bool shouldSelectUser = false)
    {
        popup_to.FillFrom(() =>
        {
            if (shouldClose_from)
                popup_from.Close();
            callback?.Invoke();
        }
        , popup_from, shouldOpen_to, shouldAnimate_to, shouldSelectUser);
    }

    /// <summary>
    /// Shows another popup's card in this one. With shouldOpen_to the full open path runs; without
    /// it only _Setup runs, so the content is refreshed but the container's visibility is left
    /// unchanged.
    /// </summary>
    public void FillFrom(Action callback, PlayerInfosPopupManager popup_from, bool shouldOpen_to = true, bool shouldAnimate_to = false, bool shouldSelectUser = false)
    {
        if (popup_from == null)
        {
            callback?.Invoke();
            return;
        }

        // Throws if popup_from has no Data yet, because data.Id is read on the next line without a
        // null check.
        var data = popup_from.Data;

        string userId = data.Id;

        // Resolved again here, because FillFrom does not go through OpenOrShow, where isMyself is
        // normally set.
        isMyself = false;

        if (!string.IsNullOrEmpty(userId))
        {
            Game game = Game.Instance;
            PlayersManager playersManager = game != null ? game.PlayersManager : null;
            PlayerMe playerMe = playersManager != null ? playersManager.Me : null;
            if (playerMe == null)
            {
                DataPlayerDetails playerDetails = game != null ? game.PlayerDetails : null;
                if (playerDetails != null)
                {
                    isMyself = playerDetails.Id == userId;
                }
            }
            else
            {
                isMyself = userId == playerMe.Id;
            }
        }

        if (shouldOpen_to)
        {
            _Open(data, shouldAnimate_to, callback, shouldSelectUser);
        }
        else
        {
            // Cancels any setup or open still running in this popup before the new setup starts,
            // so two fills never write the same panels.
            StopAllCoroutines();
            StartCoroutine(_Setup(data, callback, shouldSelectUser));
        }
    }

    /// <summary>
    /// Falls back to the object tagged "MapDisplay" so the popup can centre the map on the shown
    /// boat even when no grid was assigned in the inspector.
    /// </summary>
    private void Awake()
    {
        // If no map display grid is provided, try to find one
        if (grid == null)
        {
            GameObject gridGameObject = GameObject.FindGameObjectWithTag("MapDisplay");
            if (gridGameObject != null)
            {
                grid = gridGameObject.GetComponent<MapDisplayGrid>();
            }
        }
    }

    /// <summary>
    /// Close stops this popup's coroutines and resets its invite button; IsProcessing is cleared as
    /// well, since a pending request can no longer finish here.
    /// </summary>
    void OnDestroy()
    {
        Close();

        IsProcessing = false;
    }

    /// <summary>
    /// Accepts either a PlayerCardArg, which starts a server request for the card, or a
    /// ResponseGetUserCard that is already loaded. It returns true only for those two types and
    /// only when no request is pending.
    /// </summary>
    public bool OpenOrShow(Action callback = null, object data = null)
    {
        if (IsProcessing)
            return false;

        IsShown = true;


        // The id and target button are reset before the switch, so any other data type leaves the
        // popup with no current player and a hidden target button.
        m_currentPlayerId = null;
        m_btnTargetPlayer.gameObject.SetActive(false);

        switch (data)
        {
            // The card is fetched asynchronously; the popup opens later, in GetBoatPopupInfo, when
            // the response comes back.
            case PlayerCardArg playerArg:
                m_currentPlayerId = playerArg.id;
                LoadNewBoatPopupInfo(playerArg);
                return true;

            // An existing card is shown at once; isMe is written into the card so later readers of
            // it can know it belongs to the local player.
            case ResponseGetUserCard gsCardInfo:
                m_currentPlayerId = gsCardInfo.Id;

                

                // Only the Me branch guards against a missing PlayersManager; both branches assume
                // Game.Instance is set.
                PlayerMe player = Game.Instance.PlayersManager.Me;
                isMyself = false; // reset first
                if (player != null && player.Id.Equals(m_currentPlayerId))
                {
                    isMyself = true;
                    gsCardInfo.isMe = true;
                }
                // if playerMe is null, parse player details
                else if (player == null && Game.Instance.PlayerDetails.Id.Equals(m_currentPlayerId))
                {
                    isMyself = true;
                    gsCardInfo.isMe = true;
                }

                // The board player is built from the card's own boat state, so a card passed in
                // directly can still be placed and selected on the map.
                GetBoatPopupInfo(gsCardInfo, gsCardInfo.Id, new PlayerOpponent(gsCardInfo.ToBoatState() ,false));
                return true;
        }


        return false;
    }


    /// <summary>
    /// Stops every coroutine on this component, which includes a pending setup, open animation wait
    /// and flag download, so nothing writes to the popup after it is closed.
    /// </summary>
    public void Close()
    {
        StopAllCoroutines();

        m_isSetup = false;

        m_currentPlayerId = null;

        IsShown = false;

        // Listeners are removed as well as the button being disabled, so the invite handler from a
        // previous card cannot fire for the next one.
        m_btnInvite.RemoveAllClickListeners();
        m_btnInvite.IsEnabled = false;
        m_inviteCheck.SetActive(false);

        // Only the container is hidden; the popup's own GameObject stays active, so the next _Open
        // takes its StopAllCoroutines branch.
        if (container != null)
            container.gameObject.SetActive(false);
    }

    /// <summary>
    /// Asks the server for a player's card and hands the response to GetBoatPopupInfo. Values the
    /// caller already knows (race, leg, a known rank, pilot-boat type) are written over the
    /// response before display.
    /// </summary>
    public void LoadNewBoatPopupInfo(PlayerCardArg cardArg)
    {
        string userId = cardArg.id;

        PlayerMe player = Game.Instance.PlayersManager.Me;
        isMyself = false; // reset first
        if (player != null && player.Id.Equals(userId))
        {
            isMyself = true;
        }
        // if playerMe is null, parse player details
        else if (player == null && Game.Instance.PlayerDetails.Id.Equals(userId))
        {
            isMyself = true;
        }

        // Stays true until the response arrives; a null response clears it here, and any other
        // response clears it in GetBoatPopupInfo.
        IsProcessing = true;

        Game.Instance.GameSparksManager.GetUserCard(response =>
        {
            if (response != null)
            {
                response.raceId = cardArg.raceId;
                response.legNum = cardArg.legNum;
                // A rank of zero or below means no known rank, so the server value is kept; for
                // example lastKnownRank 12 replaces the response rank and 0 does not.
                if (cardArg.lastKnownRank > 0)
                {
                    response.rank = cardArg.lastKnownRank;
                }

                // The pilot boat is asked for by the fixed id "pilotBoat"; copying it into type
                // makes setup show the pilot-boat header and panel.
                if (cardArg.id == "pilotBoat")
                {
                    response.type = cardArg.id;
                }

                GetBoatPopupInfo(response, userId, cardArg.player);
            }
            else
            {
                IsProcessing = false;
            }

        }, userId, cardArg.raceId, cardArg.legNum);
    }

    /// <summary>
    /// Fills every panel from the card while the root is hidden, yielding a frame between steps to
    /// spread the work over several frames. At the end it shows the root and sets m_isSetup, which
    /// releases _DoOpen. A data object that is not a ResponseGetUserCard leaves Data null, and only
    /// the options displayer and containers are updated.
    /// </summary>
    protected IEnumerator _Setup(object data = null, Action callback = null, bool shouldSelectUser = true)
    {
        // Hides the content during the fill so a half-updated card is never drawn.
        m_rootContainer.SetActive(false);

        Data = data as ResponseGetUserCard;

        isPiloatBoat = false;

        // Runs before the first yield, so a _DoOpen started in the same frame always finds it
        // false and waits for this setup to finish.
        m_isSetup = false;

        if (Data != null)
        {
            PlayerPreferences pref = Game.Instance.Preferences;
            if (pref != null)
            {
                isUsingMetric = pref.IsUsingMetric;
            }

            loca = Game.Instance.Localizator;
            ResponseGetUserCard response = Data;

            isPiloatBoat = response.type == "pilotBoat";

            // Only when GetBoatPopupInfo stored a board player; cards opened through FillFrom have
            // none, so no map movement happens for them.
            if (player != null)
            {
                if (!player.IsMe)
                {
                    // For non "me", we have a better location for his boat (coordinate sent in profile information)

                    if (player.Id == response.Id && response.pos.HasValue && response.heading.HasValue)
                    {
                        // Other boats get the position and heading carried by the card; the pilot
                        // boat keeps its fixed position.
                        if (player.Status != "pilotBoat") // don't update pilot boat on option is stops (it's a fix position)
                        {
                            player.Coords = new Vector2(response.pos.Value.lon, response.pos.Value.lat);
                            player.Heading = response.heading.Value;
                        }

                        // Selecting and pointing at the boat needs the in-game course display, so
                        // it only happens in StateInGame and when the caller asked for selection.
                        if (Game.Instance.FSM.CurrState is StateInGame inGameState && shouldSelectUser)
                        {
                            RaceCourseDisplayManager raceCourseDisplayManager = inGameState.RaceCourseDisplayManager;
                            if (raceCourseDisplayManager != null)
                            {
                                raceCourseDisplayManager.OnUserTouched(player);
                                raceCourseDisplayManager.PointUser(player);
                                if (grid != null)
                                {
                                    grid.CenterOnPosition(player.Latitude, player.Longitude, false);
                                }
                                // This frame break runs only after a selection, which gives the
                                // course display a frame before the panels are filled.
                                yield return null;
                            }
                        }
                    }
                }
                else
                {
                    // For "me", we need to use his position computed locally (so in race, we need his small line position, not the end of the complete route)
                    if (shouldSelectUser && grid != null)
                    {
                        grid.CenterOnPosition(player.Latitude, player.Longitude, false);
                    }
                }
            }

            // Cleared after use, so a later setup from another path does not move or select this
            // boat again.
            player = null;

            // Must be set before the top, boat and sailing panels, which all read it.
            isInStealth = !string.IsNullOrEmpty(response.state) && response.state.Equals("stealthMode");

            SetHeaderPanel(response);
            yield return null;

            WarningOutOfLeg.SetActive(false);
            WarningNoPrep.SetActive(false);
            WarningInfoInLobby.SetActive(false);

            DisplayBoatStateInfoLeg.SetActive(false);
            DisplayBoatStateBoat.SetActive(false);
            DisplayBoatStateSailing.SetActive(false);

            m_btnInvite.RemoveAllClickListeners();
            m_btnInvite.IsEnabled = false;
            m_inviteCheck.SetActive(false);

            // Warnings apply to every type except "real". A card with positive race and leg ids
            // shows the out-of-leg warning and enables invite for "outOfLeg", or the no-prep
            // warning for "prep"; a card without them shows the lobby warning.
            if (response.type != "real")
            {
                if (response.raceId != null && response.raceId > 0 && response.legNum != null && response.legNum > 0)
                {
                    if (response.state == "outOfLeg")
                    {
                        WarningOutOfLeg.SetActive(true);

                        m_btnInvite.AddClickListener(_OnClickOnInvite);
                        m_btnInvite.IsEnabled = true;
                    }
                    else if (response.state == "prep")
                    {
                        WarningNoPrep.SetActive(true);
                    }
                }
                else
                {
                    WarningInfoInLobby.SetActive(true);
                }
            }

            // The boat and sailing sections need a boat actually sailing the leg, so they stay
            // hidden for the pilot boat and out-of-leg players; the leg section is also hidden
            // during "prep".
            if (response.type != "pilotBoat" && response.state != "outOfLeg")
            {
                if (response.state != "prep")
                {
                    DisplayBoatStateInfoLeg.SetActive(true);
                }

                DisplayBoatStateBoat.SetActive(true);
                DisplayBoatStateSailing.SetActive(true);
            }

            // Out-of-leg cards skip the top, boat and sailing fills entirely, and those sections
            // were hidden above.
            if (response.state != "outOfLeg")
            {
                SetTopInfoPanel(response);
                yield return null;

                SetBoatInfoPanel(response);
                yield return null;

                SetSailingInfoPanel(response);
                yield return null;
            }

            SetRealBoatDescPanel(response);
            yield return null;

            SetSocialPanel(response);
            yield return null;

            // Runs for every card type, so the pilot-boat panel is hidden again when a normal card
            // follows a pilot-boat one.
            SetupPilotBoatPanel(response);

            // Socials
            m_btnTargetPlayer.Setup(response);

            // In viewer state the profile options are hidden instead of being set up for this
            // player.
            StateInViewer inViewerState = Game.Instance.FSM.CurrState as StateInViewer;

            if (inViewerState == null)
            {
                m_profileOptionsDisplayer.Setup(response.Id);
            }
            else
            {
                m_profileOptionsDisplayer.gameObject.SetActive(false);
            }
        }
        else
        {
            m_profileOptionsDisplayer.gameObject.SetActive(false);
        }

        bool shouldActivateOptionsContainer = m_profileOptionsDisplayer.gameObject.activeSelf;
        bool shouldActivateSocialContainer = _shouldActivateSocialContainer;

        // Set before the social container is evaluated on the next line, because the social
        // property reads this container's state.
        m_optionsDisplayContainer.SetActive(m_profileOptionsDisplayer.gameObject.activeSelf);
        // Re-evaluated after the options container has been set, so the social container is shown
        // only when the options container is hidden.
        m_socialContainer.SetActive(_shouldActivateSocialContainer);

        // Rebuilds the layout at once so sizes are right before the root is revealed one frame
        // later.
        LayoutRebuilder.ForceRebuildLayoutImmediate(container.GetComponent<RectTransform>());

        yield return null;

        // Setting m_isSetup after the root is shown releases the waiting _DoOpen, and the setup
        // callback (null when started by _Open) runs last.
        m_rootContainer.SetActive(true);
        m_isSetup = true;

        callback?.Invoke();
    }

    /// <summary>
    /// False for the pilot boat, while the options container is shown, or in viewer state;
    /// otherwise true when the viewer button is enabled or any social or link button was switched
    /// on by SetSocialPanel.
    /// </summary>
    private bool _shouldActivateSocialContainer
    {
        get
        {
            if (isPiloatBoat)
            {
                return false;
            }

            if (m_optionsDisplayContainer.activeSelf)
            {
                return false;
            }

            StateInViewer viewer_state = Game.Instance.FSM.CurrState as StateInViewer;
            if (viewer_state != null)
                return false;

            return (buttonViewer != null && buttonViewer.IsEnabled) || friendBtn.activeSelf || socialBtn.activeSelf || chatBtn.activeSelf || urlBtn.activeSelf || facebookBtn.activeSelf || twitterBtn.activeSelf;
        }
    }

    /// <summary>
    /// Final step for a fetched card: clears IsProcessing, drops stale responses while in game, and
    /// on success stores the board player and opens the popup. A response with errors is only
    /// logged and the popup is not opened.
    /// </summary>
    private void GetBoatPopupInfo(ResponseGetUserCard response, string userId, PlayerBase _player)
    {
        IsProcessing = false;

        // In game, a response that arrives after Close or after another player was asked for only
        // refreshes the target button and does not reopen the popup with old data.
        if (Game.Instance.FSM.CurrState is StateInGame)
        {
            if (!IsShown || userId != m_currentPlayerId)
            {
                // User already closed the popup, so don't open it again.. and avoid displaying old popup data
                m_btnTargetPlayer.Setup(response);
                return;
            }
        }

        if (response != null && !response.HasGSErrors && !response.HasRCError)
        {
            StopAllCoroutines();
            // The requested id is written into the card so later reads of Data.Id match the player
            // that was asked for.
            response.Id = userId;
            player = _player;
            _Open(response);
        }
        else
        {
            Debug.LogError("GetBoatPopupInfo : Error while retrieving profile information");
        }
    }

    /// <summary>
    /// Downloads a flag image by country code and shows it on the given image; an empty or null
    /// code leaves the image as it is.
    /// </summary>
    void SetFlag(Image flagImage, string country)
    {
        if (country != null && country.Length > 0)
        {
            // Builds base + "/32/" + upper-case code + ".png", so "fr" becomes base/32/FR.png; the
            // download is a coroutine on this component and stops when Close runs.
            string url = Constants.REMOTE_FLAGS_BASE_IMG_URL + "/" + 32 + "/" + country.ToUpper() + ".png";

            StartCoroutine(ImageUtils.LoadImage(url, (Texture2D texture) =>
            {
                ImageUtils.SetTextureToImage(texture, flagImage);
                flagImage.preserveAspect = true;
            }));
        }
    }

    /// <summary>
    /// While the container is active and the boat is in stealth, the boat image's alpha is
    /// recomputed each frame to make it pulse.
    /// </summary>
    void Update()
    {
        if (container.activeSelf)
        {
            if (isInStealth)
            {
                float max = 0.8f;
                float min = 0.4f;
                float mid = Mathf.Cos(Time.time);
                // Maps cos(t), which runs from -1 to 1, onto 0.4 to 0.8: cos 1 gives 0.8, cos 0
                // gives 0.6 and cos -1 gives 0.4, one full pulse every 2π seconds.
                mid = ((mid + 1) * (max - min) / 2) + min;
                if (boatRenderImage != null)
                {
                    boatRenderImage.color = new Color(1, 1, 1, mid);
                }
            }
        }
    }

    /// <summary>
    /// Colours the header by card type and shows one of three header layouts: real skipper, pilot
    /// boat, or the normal player with name, VSR, flag and avatar.
    /// </summary>
    void SetHeaderPanel(ResponseGetUserCard response)
    {
        // "certified" and "real" share a colour, the pilot boat gets a transparent header, and any
        // unlisted type falls back to normalColor from the inspector.
        switch (response.type)
        {
            case ("certified"):
                headerBackground.color = Constants.MainColorBoatCertified;
                break;

            case ("champion"):
                headerBackground.color = Constants.MainColorBoatChampion;
                break;

            case ("real"):
                headerBackground.color = Constants.MainColorBoatCertified;
                break;

            case ("top"):
                headerBackground.color = Constants.MainColorBoatTopVSR;
                break;

            case ("sponsor"):
                headerBackground.color = Constants.MainColorBoatBranding;
                break;

            case ("pilotBoat"):
                headerBackground.color = Color.clear;
                break;

            default:
                headerBackground.color = normalColor;
                break;
        }


        if (response.type == "real")
        {
            normalBoatHeaderInfo.SetActive(false);
            realBoatHeaderInfo.SetActive(true);
            piloatBoatHeaderInfo.SetActive(false);

            realSkipperName.text = response.realSkipperName;

            // The flag is switched on first and hidden again when no country is given, so a flag
            // left over from a previous card never stays on screen.
            realBoatFlag.gameObject.SetActive(true);
            if (string.IsNullOrEmpty(response.realSkipperCountry))
            {
                realBoatFlag.gameObject.SetActive(false);
            }
            else
            {
                SetFlag(realBoatFlag, response.realSkipperCountry);
            }

            avatarContainer.SetActive(false);
        }
        else if (response.type == "pilotBoat")
        {
            normalBoatHeaderInfo.SetActive(false);
            realBoatHeaderInfo.SetActive(false);
            piloatBoatHeaderInfo.SetActive(true);

            avatarContainer.SetActive(false);
        }
        else
        {
            normalBoatHeaderInfo.SetActive(true);
            realBoatHeaderInfo.SetActive(false);
            piloatBoatHeaderInfo.SetActive(false);

            normalBoatName.text = response.displayName;
            if (VSRSlider != null)
                VSRSlider.Init(response.VSR);

            if (vsrBoatRanking != null)
                vsrBoatRanking.text = VRStringUtils.FormatRank(response.VSR.rank, Game.Instance.Localizator);

            normalBoatFlag.gameObject.SetActive(true);
            if (string.IsNullOrEmpty(response.country))
            {
                normalBoatFlag.gameObject.SetActive(false);
            }
            else
            {
                SetFlag(normalBoatFlag, response.country);
            }

            avatarContainer.SetActive(true);
            new AvatarHandler(this, avatarImage, response.gravatarHash, response.avatarPict);
        }
    }

    /// <summary>
    /// Shows either the real boat's "Skipper of" line or the leg name and rank for other types.
    /// </summary>
    void SetTopInfoPanel(ResponseGetUserCard response)
    {
        if (response.type == "real")
        {
            legInfo.SetActive(false);
            realBoatInfo.SetActive(true);
            realBoatName.text = "<color=grey>" + loca.GetLoc("vro.app.general.SkipperOf", "Skipper of") + "</color> \n<b><size=24>" + response.realBoatName + "</size></b>";
        }
        else
        {
            legInfo.SetActive(true);
            realBoatInfo.SetActive(false);

            State currState = Game.Instance.FSM.CurrState;

            // Missing race or leg ids become 0 before the lookup.
            RaceLegInfos infos = Game.Instance.RaceListManager.GetLegInfos(response.raceId.GetValueOrDefault(), response.legNum.GetValueOrDefault());
            // The leg name comes from the race list, then from the current state's race info, then
            // an empty string.
            legName.text = infos != null ? infos.legName : currState != null ? currState.RaceInfos.legName : string.Empty;
            if (isInStealth)
            {
                legRanking.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
            }
            else
            {
                // A missing rank is formatted as 0.
                VRStringUtils.FormatRank(response.rank.HasValue ? response.rank.Value : 0, loca, legRanking, null);
            }
        }
    }

    Boat3DDisplay boat3D;

    /// <summary>
    /// Looked up by the "BoatPrep3D" tag on first use and cached; a destroyed display reads as null
    /// and is searched for again.
    /// </summary>
    private Boat3DDisplay Boat3D
    {
        get
        {
            if (boat3D == null)
            {
                GameObject go3d = GameObject.FindGameObjectWithTag("BoatPrep3D");
                if (go3d != null)
                    boat3D = go3d.GetComponent<Boat3DDisplay>();
            }

            return boat3D;
        }
    }

    [SerializeField] ContentSizeFitter m_specialContentSizeFitter;

    [SerializeField] GameObject m_specialContainerGo;

    /// <summary>
    /// Loads the boat model and skin, resets the special icons and label, and shows the single icon
    /// and label that match the card type.
    /// </summary>
    void SetBoatInfoPanel(ResponseGetUserCard response)
    {

        if (boatRenderImage != null)
        {
            boatRenderImage.color = Color.white;
        }

        BoatInfos boatInfo = response.boatInfo;
        // For the local player the boat comes from the local boat state rather than the card.
        if (isMyself && Game.Instance.PlayersManager.Me != null)
        {
            boatInfo = Game.Instance.PlayersManager.Me.BoatState.boat;
        }

        // A boat with an asset bundle loads asynchronously and is applied when the load finishes;
        // otherwise the inspector's default boat is used at once.
        if (!string.IsNullOrEmpty(boatInfo.assetBundle))
        {
            StartCoroutine(Game.Instance.BundleManager.LoadGameObjectCoroutine(boatInfo.assetBundle, boatInfo.BundleGameObjectName, (GameObject go) =>
            {
                OnBoatGameObject(go, boatInfo.skin_id, isInStealth);
            }));
        }
        else if (defaultBoat != null)
        {
            OnBoatGameObject(defaultBoat.gameObject, boatInfo.skin_id, isInStealth);
        }
        else
        {
            Debug.LogError("Loading default boat failed: none found");
        }

        // Every special element is hidden and the panel height set back to 270 before the type
        // check, so nothing from a previous card remains.
        lastCalcDate.gameObject.SetActive(false);
        specialIconContainer.SetActive(false);
        topVSRIcon.gameObject.SetActive(false);
        realBoatIcon.gameObject.SetActive(false);
        certifiedBoatIcon.gameObject.SetActive(false);
        brandingIcon.gameObject.SetActive(false);
        championBoatIcon.gameObject.SetActive(false);
        specialLabel.gameObject.SetActive(false);
        boatPanel.sizeDelta = new Vector2(boatPanel.sizeDelta.x, 270);

        if (response.type == "top")
        {
            specialIconContainer.SetActive(true);
            topVSRIcon.gameObject.SetActive(true);

            specialLabel.gameObject.SetActive(true);
            specialLabel.text = loca.GetLoc("vro.app.general.TitleVSR", "L_VSR");
            specialLabel.color = Constants.MainColorBoatTopVSR;
        }
        else if (response.type == "certified")
        {
            specialIconContainer.SetActive(true);
            certifiedBoatIcon.gameObject.SetActive(true);

            specialLabel.gameObject.SetActive(true);
            specialLabel.text = loca.GetLoc("vro.app.general.TitleCertified", "L_Certified");
            specialLabel.color = Constants.MainColorBoatCertified;
        }
        else if (response.type == "champion")
        {
            specialIconContainer.SetActive(true);
            championBoatIcon.gameObject.SetActive(true);

            specialLabel.gameObject.SetActive(true);
            specialLabel.text = loca.GetLoc("vro.app.general.TitleChampion", "L_Champion");
            specialLabel.color = Constants.MainColorBoatChampion;
        }
        else if (response.type == "real")
        {
            specialIconContainer.SetActive(true);
            realBoatIcon.gameObject.SetActive(true);

            specialLabel.gameObject.SetActive(true);
            specialLabel.text = loca.GetLoc("vro.app.general.TitleReal", "L_Real");
            specialLabel.color = Constants.MainColorBoatCertified;


            lastCalcDate.gameObject.SetActive(true);
            // lastCalcDate is a Unix time converted to a DateTime and shown in the device's local
            // time.
            lastCalcDate.text = loca.GetLoc("vro.app.general.LastUpdate", "Last update") + "\n" + TimeUtils.UnixTimeToDateTime(response.lastCalcDate).ToLocalTime();
        }
        else if (response.type == "sponsor")
        {
            specialIconContainer.SetActive(true);
            brandingIcon.gameObject.SetActive(true);

            specialLabel.gameObject.SetActive(true);
            specialLabel.text = response.branding;
            specialLabel.color = Constants.MainColorBoatBranding;
        }
    }

    /// <summary>
    /// Activates the popup if needed, then starts _Setup and _DoOpen together. The caller's
    /// callback goes to _DoOpen, so it runs once the container is shown, not merely once setup
    /// ends.
    /// </summary>
    void _Open(object data, bool shouldAnimate = true, Action callback = null, bool shouldSelectUser = true)
    {
        // Coroutines cannot start on an inactive GameObject, so it is activated first; an active
        // popup instead has its earlier setup and open coroutines stopped.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        else
        {
            StopAllCoroutines();
        }

        StartCoroutine(_Setup(data, null, shouldSelectUser));
        StartCoroutine(_DoOpen(shouldAnimate, callback));
    }

    /// <summary>
    /// Waits for _Setup, shows the container, skips the slide animation when not animating, runs
    /// the callback, plays the slide sound only when animating, and finally shows and lays out the
    /// special container.
    /// </summary>
    private IEnumerator _DoOpen(bool shouldAnimate, Action callback = null)
    {
        m_specialContainerGo.SetActive(false);

        // _Setup was started just before and cleared m_isSetup before its first yield, so this
        // wait is the branch normally taken.
        if (!m_isSetup)
        {
            yield return new WaitUntil(() => m_isSetup);
        }
        else
        {
            yield return null;
        }

        if (container != null)
        {
            container.gameObject.SetActive(true);

            LayoutRebuilder.ForceRebuildLayoutImmediate(legRanking.transform.parent.GetComponent<RectTransform>());

            // AdvanceToFinish jumps the open animation to its end state, so the popup appears in
            // place with no slide.
            if (!shouldAnimate)
            {
                m_openAnim.AdvanceToFinish();
            }
        }

        callback?.Invoke();

        if (SoundsManager.Instance != null && shouldAnimate)
            SoundsManager.Instance.TryPlaySound(SoundAction.popSlide);

        // The special container stays hidden until after the open and is only then laid out, so
        // its size is computed against the final layout.
        m_specialContainerGo.SetActive(true);

        LayoutRebuilder.ForceRebuildLayoutImmediate(m_specialContainerGo.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Puts a loaded model into the shared 3D boat display (a null model keeps the current one) and
    /// applies the skin texture only when the skin id resolves to a default skin.
    /// </summary>
    private void OnBoatGameObject(GameObject loadedBoat, string skin_id, bool stealthMode)
    {
        if (loadedBoat != null)
        {
            Boat3D.SetModel(loadedBoat);
        }

        BoatSkin boat_skin = new BoatSkin();

        if (boat_skin.FromDefault(skin_id))
        {
            Boat3D.SetTexture(boat_skin.TextureSD, stealthMode);
        }
    }

    [SerializeField] RectSliderManager sliderManager;

    /// <summary>
    /// Fills the seven sailing rows. It starts with all rows and slider points active; each row
    /// without a value is hidden and removes one slider point.
    /// </summary>
    void SetSailingInfoPanel(ResponseGetUserCard response)
    {
        PlayerMe Me = Game.Instance.PlayersManager.Me;
        // Reactivated on every fill, because each hidden row below turns off one point through
        // DesactivateLastPoint.
        sliderManager.ActiveAllPoints();

        twaLabel.transform.parent.gameObject.SetActive(true);
        windLabel.transform.parent.gameObject.SetActive(true);
        speedLabel.transform.parent.gameObject.SetActive(true);
        distUntilArrived.transform.parent.gameObject.SetActive(true);
        distFromStart.transform.parent.gameObject.SetActive(true);
        timeLabel.transform.parent.gameObject.SetActive(true);
        posLabel.transform.parent.gameObject.SetActive(true);

        bool isRecord = false;
        if (Game.Instance != null && Game.Instance.FSM != null && Game.Instance.FSM.CurrState != null && Game.Instance.FSM.CurrState.RaceInfos != null)
        {
            isRecord = Game.Instance.FSM.CurrState.RaceInfos.raceType == RaceType.record;
        }

        // Stealth text is written first; for the local player the real values below overwrite it,
        // while for another player in stealth it stays.
        if (isInStealth)
        {
            twaLabel.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
            windLabel.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
            speedLabel.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
            distUntilArrived.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
            distFromStart.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
            timeLabel.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
            posLabel.text = loca.GetLoc("vro.app.options.StealthHeader", string.Empty);
        }

        // The local player's own computed values are used; a record race shows the time since the
        // card's start date, and other races since the leg start.
        if (isMyself && Me != null)
        {
            SetTwaLabel(Me.Twa);
            SetWindLabel(Me.WindSpeedKnots);
            SetSpeedLabel(Me.SpeedKnots);
            SetDistUntilArrivedLabel(Me.DistanceRemainingMiles);
            SetDistFromStartLabel(Me.DistanceDoneMiles);
            SetTimeLabel(isRecord ? response.startDate : Me.BoatState.legStartDate);
            SetPosLabel(new Pos(Me.Latitude, Me.Longitude));
        }
        else if (!isInStealth)
        {
            // Wind at the boat's position is read only when the card has a position, and serves as
            // a fallback for missing TWA or wind speed.
            WindData? windData = null;
            if (response.pos != null && Game.Instance.WindsManager != null)
            {
                windData = Game.Instance.WindsManager.GetWindData(response.pos.Value.lat, response.pos.Value.lon, Game.Instance.WindsManager.StartDeltaHours);
            }

            // TWA comes from the card if present, else from the wind angle and the card heading,
            // else the row is hidden.
            if (response.twa != null)
            {
                SetTwaLabel(response.twa);
            }
            else if (windData != null && response.heading.HasValue)
            {
                SetTwaLabel(SailUtils.GetTWA180(windData.Value.AngleDegree, response.heading.Value));
            }
            else
            {
                SetTwaLabel(null);
            }

            if (response.tws != null)
            {
                SetWindLabel(response.tws);
            }
            else if (windData != null)
            {
                // Wind data is in km/h; multiplying by 0.539957 gives knots, the unit SetWindLabel
                // expects, so 20 km/h becomes about 10.8 knots.
                SetWindLabel(windData.Value.SpeedKmh * 0.539957f);
            }
            else
            {
                SetWindLabel(null);
            }

            SetSpeedLabel(response.speed);
            SetDistUntilArrivedLabel(response.distanceToEnd);
            SetDistFromStartLabel(response.distanceFromStart);
            SetTimeLabel(isRecord ? response.startDate : response.legStartDate);
            SetPosLabel(response.pos);
        }
    }

    #region BoatInfo's Sliders labels setups
    /// <summary>
    /// A negative TWA gets the port abbreviation and any other value the starboard one; a null TWA
    /// hides the row.
    /// </summary>
    void SetTwaLabel(float? twa)
    {
        if (!twa.HasValue)
        {
            twaLabel.transform.parent.gameObject.SetActive(false);
            sliderManager.DesactivateLastPoint();
        }
        else
            twaLabel.text = VRStringUtils.FloatToString(twa.Value, 0, precision_max: 1) + "°"
                + (
                   twa.HasValue && twa < 0
                   ? loca.GetLoc("vro.app.general.BabordAbbrev", "Port.")
                   : loca.GetLoc("vro.app.general.TribordAbbrev", "Strb.")
                );
    }

    /// <summary>
    /// Values are in knots; metric multiplies by 1.852, so 10 knots shows as 18.5 km/h.
    /// </summary>
    void SetWindLabel(float? wind)
    {
        if (!wind.HasValue)
        {
            windLabel.transform.parent.gameObject.SetActive(false);
            sliderManager.DesactivateLastPoint();
        }

        else
            windLabel.text = VRStringUtils.FloatToString(isUsingMetric ? wind.Value * 1.852f : wind.Value, 1, 1) + " "
                + (
                   isUsingMetric
                   ? loca.GetLoc("vro.app.general.Kmh", string.Empty)
                   : loca.GetLoc("vro.app.general.Nds", string.Empty)
                );
    }

    void SetSpeedLabel(float? speed)
    {
        if (!speed.HasValue)
        {
            speedLabel.transform.parent.gameObject.SetActive(false);
            sliderManager.DesactivateLastPoint();
        }
        else
            speedLabel.text = VRStringUtils.FloatToString(isUsingMetric ? speed.Value * 1.852f : speed.Value, 1, 1) + " "
                + (
                   isUsingMetric
                   ? loca.GetLoc("vro.app.general.Kmh", string.Empty)
                   : loca.GetLoc("vro.app.general.Nds", string.Empty)
                );
    }

    /// <summary>
    /// Distances are in nautical miles; metric multiplies by 1.852, so 100 miles shows as 185.2 km.
    /// </summary>
    void SetDistUntilArrivedLabel(float? dist)
    {
        if (!dist.HasValue)
        {
            distUntilArrived.transform.parent.gameObject.SetActive(false);
            sliderManager.DesactivateLastPoint();
        }
        else
            distUntilArrived.text = VRStringUtils.FloatToString(isUsingMetric ? dist.Value * 1.852f : dist.Value, 1, 1, true) + " "
                + (
                   isUsingMetric
                   ? loca.GetLoc("vro.app.general.Km", string.Empty)
                   : loca.GetLoc("vro.app.general.Mille", string.Empty)
                );

    }

    void SetDistFromStartLabel(float? dist)
    {
        if (!dist.HasValue)
        {
            distFromStart.transform.parent.gameObject.SetActive(false);
            sliderManager.DesactivateLastPoint();
        }
        else
            distFromStart.text = VRStringUtils.FloatToString(isUsingMetric ? dist.Value * 1.852f : dist.Value, 1, 1, true) + " "
                + (
                   isUsingMetric
                   ? loca.GetLoc("vro.app.general.Km", string.Empty)
                   : loca.GetLoc("vro.app.general.Mille", string.Empty)
                );
    }

    /// <summary>
    /// Shows the time elapsed since a start given in milliseconds.
    /// </summary>
    void SetTimeLabel(long? time)
    {
        // The start is compared in seconds with the server clock; a missing start, or one in the
        // future, hides the row. For example, a start of 1,000,000,000,000 ms is 1,000,000,000 s,
        // and with the server at 1,000,003,600 s the label shows a duration of 3600 s.
        if (!time.HasValue || time.Value / 1000 > TimeUtils.UnixTimeStampNowServer)
        {
            timeLabel.transform.parent.gameObject.SetActive(false);
            sliderManager.DesactivateLastPoint();
        }
        else
            timeLabel.text = VRStringUtils.FormatDuration((TimeUtils.UnixTimeStampNowServer - time.Value / 1000), loca);
    }

    /// <summary>
    /// A null position hides the row; otherwise any " - " in the formatted coordinates is turned
    /// into a line break.
    /// </summary>
    void SetPosLabel(Pos? pos)
    {
        if(!pos.HasValue)
        {
            posLabel.transform.parent.gameObject.SetActive(false);
            sliderManager.DesactivateLastPoint();
        }
        else
        {
            posLabel.text = VRStringUtils.CoordToString(pos.Value.lat, pos.Value.lon).Replace(" - ", "\n");
        }
    }
#endregion

    #region Real Boat
    /// <summary>
    /// Hides the real-boat description for every card type.
    /// </summary>
    void SetRealBoatDescPanel(ResponseGetUserCard response)
    {
        realBoatDesc.SetActive(false);
    }

    #endregion

    [SerializeField] GameObject m_rootContainer;

    [SerializeField] ProfileBoatOptionsDisplayer m_profileOptionsDisplayer;

    [Header("Invite")]
    [SerializeField] ButtonScaleOnMouse m_btnInvite;
    [SerializeField] GameObject m_inviteCheck;

    [Header("Header")]
    [SerializeField] UnityEngine.UI.Image headerBackground;

    [SerializeField] GameObject normalBoatHeaderInfo;
    [SerializeField] GameObject realBoatHeaderInfo;
    [SerializeField] GameObject piloatBoatHeaderInfo;

    [SerializeField] Image avatarImage;
    [SerializeField] GameObject avatarContainer;
    [SerializeField] Text normalBoatName;
    [SerializeField] Text vsrBoatRanking;
    [SerializeField] Image normalBoatFlag;

    [Header("VSR")]
    [SerializeField] SliderHelper VSRSlider;

    [SerializeField] Text realSkipperName;
    [SerializeField] Image realBoatFlag;

    [Header("Warning")]
    [SerializeField] GameObject WarningNoPrep;
    [SerializeField] GameObject WarningOutOfLeg;
    [SerializeField] GameObject WarningInfoInLobby;

    [Header("Top info")]
    [SerializeField] GameObject DisplayBoatStateInfoLeg;

    [SerializeField] GameObject legInfo;
    [SerializeField] GameObject realBoatInfo;
    [SerializeField] Text legName;
    [SerializeField] Text legRanking;
    [SerializeField] Text realBoatName;

    [Header("Boat info")]
    [SerializeField] GameObject DisplayBoatStateBoat;

    [SerializeField] RectTransform boatPanel;
    [SerializeField] RawImage boatRenderImage;
    [SerializeField] GameObject specialIconContainer;
    [SerializeField] Image topVSRIcon;
    [SerializeField] Image realBoatIcon;
    [SerializeField] Image certifiedBoatIcon;
    [SerializeField] Image championBoatIcon;
    [SerializeField] Image brandingIcon;
    [SerializeField] Text specialLabel;
    [SerializeField] BoatDisplay defaultBoat;
    [SerializeField] Text lastCalcDate;

    [Header("Sailing info")]
    [SerializeField] GameObject DisplayBoatStateSailing;

    [SerializeField] Text twaLabel;
    [SerializeField] Text windLabel;
    [SerializeField] Text speedLabel;
    [SerializeField] Text distUntilArrived;
    [SerializeField] Text distFromStart;
    [SerializeField] Text timeLabel;
    [SerializeField] Text posLabel;

    [Header("Real boat desc")]
    [SerializeField] GameObject realBoatDesc;

    [SerializeField] Text realBoatDescLabel;

    [SerializeField] ChangeStateToViewer buttonViewer;


    [Header("Social")]
    [SerializeField] GameObject friendBtn;
    [SerializeField] GameObject socialBtn;
    [SerializeField] GameObject chatBtn;
    [SerializeField] GameObject urlBtn;
    [SerializeField] GameObject facebookBtn;
    [SerializeField] GameObject twitterBtn;
    [SerializeField] private GameObject m_socialContainer;

    [Header("Options")]
    [SerializeField] private GameObject m_optionsDisplayContainer;

    [Header("Message")]
    [SerializeField] GameObject messagePanel;


    [Header("Pilot boat panel")]
    [SerializeField] GameObject pilotBoatPanel;
    [SerializeField] Text pilotBoatPrice;
    OverlayPopupPilotBoatPurchased pilotBoatPopup;

    /// <summary>
    /// Hides every social button, then turns them back on by card type; the local player's own card
    /// ends with all of them hidden.
    /// </summary>
    void SetSocialPanel(ResponseGetUserCard response)
    {
        // hide
        friendBtn.SetActive(false);
        socialBtn.SetActive(false);
        chatBtn.SetActive(false);
        urlBtn.SetActive(false);
        facebookBtn.SetActive(false);
        twitterBtn.SetActive(false);
        // The viewer button is hidden here and set up again only for the default player types
        // below.
        buttonViewer.Hide();

        int buttonActiveCount = 0;

        // The pilot boat gets no social buttons.
        if (response.type == "pilotBoat")
        {

        }
        else // other
        {
            // Certified and real boats can show all three link buttons, one for each non-empty
            // URL.
            if (response.type == "certified" || response.type == "real")
            {
                if (buttonActiveCount < 3)
                    buttonActiveCount += SetButtonURL(facebookBtn, response.facebookURL);

                if (buttonActiveCount < 3)
                    buttonActiveCount += SetButtonURL(urlBtn, response.websiteURL);

                if (buttonActiveCount < 3)
                    buttonActiveCount += SetButtonURL(twitterBtn, response.twitterURL);
            }
            else if (response.type == "champion")
            {
                // Champions show at most two links, filled in the order Facebook, website,
                // Twitter; with all three URLs set, Twitter is left out.
                if (buttonActiveCount < 2)
                    buttonActiveCount += SetButtonURL(facebookBtn, response.facebookURL);

                if (buttonActiveCount < 2)
                    buttonActiveCount += SetButtonURL(urlBtn, response.websiteURL);

                if (buttonActiveCount < 2)
                    buttonActiveCount += SetButtonURL(twitterBtn, response.twitterURL);

                chatBtn.GetComponent<BtnSocial>().SetIdPlayer(response.Id);
                // Chat is shown only in StateInGame and only when this popup is not inside the
                // social screen.
                chatBtn.SetActive(Game.Instance.FSM.CurrState is StateInGame && !isInSocial);
            }
            else
            {
                SetViewerButton(response);

                friendBtn.SetActive(true);
                if (friendBtn.GetComponent<BtnFriendAddRemove>())
                {
                    friendBtn.GetComponent<BtnFriendAddRemove>().SetSocialInfoPlayer(response.Id, response.displayName, response.gravatarHash, response.avatarPict);
                }

                // Friend state comes from the open social popup's friend list, or, when that gives
                // no result, from the board player's followee flag.
                bool hasFollowee = false;
                GameObject socialPopup = GameObject.FindGameObjectWithTag("PopupSocial");
                if (socialPopup != null && socialPopup.GetComponent<OverlayPopupSocial>())
                {
                    hasFollowee = socialPopup.GetComponent<OverlayPopupSocial>().IsInFriendList(response.Id);
                }
                if (!hasFollowee)
                {
                    Game game = Game.Instance;
                    PlayersManager playersManager = game != null ? game.PlayersManager : null;
                    if (playersManager != null)
                    {
                        PlayerBase player = playersManager.GetById(response.Id);
                        if (player != null)
                        {
                            hasFollowee = player.IsFollowee;
                        }
                    }
                }

                if (friendBtn.GetComponent<BtnFriendAddRemove>())
                {
                    friendBtn.GetComponent<BtnFriendAddRemove>().InitFriendState(hasFollowee);
                }

                chatBtn.GetComponent<BtnSocial>().SetIdPlayer(response.Id);
                chatBtn.SetActive(Game.Instance.FSM.CurrState is StateInGame && !isInSocial);
            }
        }

        // Runs after every branch, so a player's own card never shows social or link buttons.
        if (isMyself)
        {
            friendBtn.SetActive(false);
            socialBtn.SetActive(false);
            chatBtn.SetActive(false);
            urlBtn.SetActive(false);
            facebookBtn.SetActive(false);
            twitterBtn.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the button and sets it to open the URL through a warning prompt; returns 1 when it did
    /// so and 0 for an empty URL, which feeds the per-type button count.
    /// </summary>
    int SetButtonURL(GameObject button, string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            button.SetActive(true);
            // Old listeners are removed first so reusing the popup for another card does not stack
            // URL handlers.
            button.GetComponent<ButtonScaleOnMouse>().RemoveAllClickListeners();
            button.GetComponent<ButtonScaleOnMouse>().AddClickListener(() =>
            {
                Constants.OpenURL(url, true, Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "Warning"), Game.Instance.Localizator.GetLoc("vro.app.general.externalPage", "You will be redirected to an external page"));
            });

            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Does nothing when no viewer button is assigned.
    /// </summary>
    void SetViewerButton(ResponseGetUserCard response)
    {
        if (buttonViewer == null)
        {
            return;
        }

        buttonViewer.Init(response);
    }

    /// <summary>
    /// Hides the message panel for certified, real and sponsor cards; for others it shows it only
    /// when the social popup is not already open, and points its chat button at the card's player.
    /// </summary>
    void SetMessagePanel(ResponseGetUserCard response)
    {
        if (response.type == "certified" || response.type == "real" || response.type == "sponsor")
        {
            messagePanel.SetActive(false);
        }
        else
        {
            bool isAlreadyInSocial = Singleton<LobbyPopupManager>.Instance.IsPopupOpen<OverlayPopupSocial>("PopupSocial");
            messagePanel.SetActive(!isAlreadyInSocial);
            if (messagePanel.GetComponentInChildren<BtnSocial>())
            {
                messagePanel.GetComponentInChildren<BtnSocial>().SetIdPlayer(response.Id);
            }
        }
    }

    /// <summary>
    /// Shows the purchase panel with the credit price only for the pilot-boat card.
    /// </summary>
    void SetupPilotBoatPanel(ResponseGetUserCard response)
    {
        if (response.type == "pilotBoat")
        {
            pilotBoatPanel.SetActive(true);

            pilotBoatPrice.text = Game.Instance.Localizator.GetLoc("vro.app.information.CardCost", "Cost : ") + response.pilotBoatCredits;
        }
        else
        {
            pilotBoatPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Buys the pilot boat in game: looks up the result popup on first use, checks the credit
    /// balance against Data's price, and asks the player to confirm. The move request is sent only
    /// after a "yes".
    /// </summary>
    public void OnPilotBoatPurchase()
    {
        if (pilotBoatPopup == null)
        {
            // The lookup is cached; if no popup is found, nothing happens on this click.
            pilotBoatPopup = Singleton<LobbyPopupManager>.Instance.FindPopupByTag("PopupPilotBoatPurchased") as OverlayPopupPilotBoatPurchased;
        }

        if (Game.Instance.FSM.CurrState != null && Game.Instance.FSM.CurrState is StateInGame && Singleton<LobbyPopupManager>.Instance != null && pilotBoatPopup != null)
        {
            StateInGame sig = Game.Instance.FSM.CurrState as StateInGame;
            // A balance below the price opens the credits shop instead of the confirmation.
            if (sig.EnterRaceData.CurrentBoatState.balance.Total >= Data.pilotBoatCredits)
            {
                // see for custom message
                string specificMessage = string.Empty;

                ProgramControlManager progCtrl = Singleton<ProgramControlManager>.Instance;
                WaypointsControlManager wayCtrl = Singleton<WaypointsControlManager>.Instance;
                // An extra warning is added when a program or waypoints are active on the player's
                // boat.
                if ((progCtrl != null && progCtrl.IsProgramActivated) || (wayCtrl != null && wayCtrl.HasWaypoints))
                {
                    specificMessage = Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatWarning", string.Empty);
                }

                // On confirm the result popup opens in state 1 and the move request is sent with
                // the current race and leg.
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel, "vro.app.options.PilotBoatName", string.Empty, string.Empty, specificMessage, false, string.Empty, string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatJoinPrice", string.Empty), Data.pilotBoatCredits), (bool yes) =>
                {
                    if (yes)
                    {
                        pilotBoatPopup.Open(1);

                        Game.Instance.GameSparksManager.MoveToPilotBoat(OnResponsePilotBoatPurchase, sig.RaceInfos.raceId, sig.RaceInfos.legNum);
                    }
                }));
            }
            else
            {
                // Open credits shop popup
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("CreditsShop");
            }
        }
    }

    /// <summary>
    /// On a valid response, refreshes the boat state, updates the balance, removes the pilot boat
    /// from the board, marks the purchase popup with state 2, centres the map, opens the main
    /// controls and closes this card. Any other response sets state 3.
    /// </summary>
    private void OnResponsePilotBoatPurchase(ResponseBuyPilotBoat response)
    {
        if (response != null && response.IsValid)
        {
            // The boat state's credits are set from the new balance before it is sent to the
            // refresh.
            response.boatState.credits = response.balance.Total;
            // trigger a vr/boat_state
            if (Singleton<RefreshManager>.Instance != null && response.boatState != null) // should be always not null
            {
                Singleton<RefreshManager>.Instance.RefreshBoatState("PlayerInfosPopupManager.OnResponsePilotBoatPurchase(1)", response.boatState, true);
            }

            // update balance
            PlayersManager playerManager = Game.Instance.PlayersManager;

            PlayerMe me = playerManager.Me;
            if (me != null)
            {
                me.SetBalance(response.balance);
            }

            // remove the pilot boat
            PlayerBase pilotBoat = playerManager.GetById("pilotBoat");
            // The pilot boat's trajectory line is cleared and its object destroyed before it is
            // removed from the players manager.
            if (pilotBoat != null)
            {
                if (pilotBoat.BoatGameObject != null)
                {
                    BoatTrajectoryLine btl = pilotBoat.BoatGameObject.GetComponent<BoatTrajectoryLine>();
                    if (btl != null)
                        btl.Clear();

                    Destroy(pilotBoat.BoatGameObject);
                }
                playerManager.RemoveById(pilotBoat.Id);
            }

            // update popup
            pilotBoatPopup.UpdateState(2);

            // focus on position
            if (grid != null && response.boatState != null) // should be always not null
            {
                grid.CenterOnPosition(response.boatState.pos.lat, response.boatState.pos.lon);
            }

            ControlsPopupManager ctrlPopupManager = Singleton<ControlsPopupManager>.Instance;
            if (ctrlPopupManager != null) // display the current instrumented boat control
            {
                ctrlPopupManager.MainControlsPopup.Open();
            }

            // close information popup
            Close();
        }
        else
        {
            pilotBoatPopup.UpdateState(3);
        }
    }

    /// <summary>
    /// Sends a leg invite for the shown player. It logs and returns when there is no card, no
    /// player id, no positive race and leg, or no GameSparks manager.
    /// </summary>
    private void _OnClickOnInvite()
    {
        if (Data == null)
        {
            Debug.LogError($"[{nameof(_OnClickOnInvite)}] No user card found".ColorTo("ff4000ff"));
            return;
        }
        if (string.IsNullOrEmpty(Data.Id) || !Data.raceId.HasValue || Data.raceId.Value <= 0 || !Data.legNum.HasValue || Data.legNum.Value <= 0)
        {
            Debug.LogError($"[{nameof(_OnClickOnInvite)}] No proper user/race data found".ColorTo("ff4000ff"));
            return;
        }

        if (Game.Instance == null || Game.Instance.GameSparksManager == null)
        {
            Debug.LogError($"[{nameof(_OnClickOnInvite)}] Could not find GameSparksManager".ColorTo("ff4000ff"));
            return;
        }

        // Disabled before sending so repeated clicks cannot send more invites while the request is
        // pending.
        m_btnInvite.IsEnabled = false;

        // _OnInviteToLegResponse is passed in both callback positions.
        Game.Instance.GameSparksManager.InviteToLeg(_OnInviteToLegResponse, Data.Id, Data.raceId.Value, Data.legNum.Value, _OnInviteToLegResponse);
    }

    /// <summary>
    /// On success the button stays disabled and the check mark is shown; on failure the button is
    /// enabled again and the check hidden.
    /// </summary>
    private void _OnInviteToLegResponse(ResponseInviteToLeg response)
    {
        // A request error whose message contains "already invited", in any letter case, counts as
        // success, so the check mark also shows for a player who was invited before.
        bool success = response != null && !response.HasGSErrors && (!response.HasRCError || response.RCError.Message.ToLower().Contains("already invited"));

        if (!success)
        {
            m_btnInvite.IsEnabled = true;
            m_inviteCheck.SetActive(false);
            return;
        }

        m_btnInvite.IsEnabled = false;
        m_inviteCheck.SetActive(true);
    }
}
