/*
 * Drives the screen shown before a player enters a race. It shows the race details, then a gift
 * panel with free credits, and then hands off to the current StateEnterRace to enter the leg. Show
 * resets every panel and starts the _Show coroutine, which fills the details, logo and course
 * image, loads the boat model and keeps a loading indicator up until m_isBoatLoaded is set. The
 * play button only marks a request; Update then polls m_playStatus and m_partnerCodeStatus,
 * checking any typed partner code with GameSparks before switching to the gift panel. Hide resets
 * all of this state and moves the game FSM to "StateInLobby".
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Services.GameSparks;

//--------------------------------------------
/// <summary>
/// Definition of the class <c>EnterRaceScreen</c>.
/// </summary>
//--------------------------------------------
public class EnterRaceScreen : Singleton<EnterRaceScreen>
{
    // types
    public enum PlayStatus
    {
        /// <summary>
        /// Idle waits for the play button, Asked is polled by Update each frame, and Launched means
        /// the gift panel is up and Update does nothing more.
        /// </summary>
        Idle,
        Asked,
        Launched
    }

    public enum PartnerCodeStatus
    {
        /// <summary>
        /// Unchecked means no request has been made, Checking holds Update while a server reply is
        /// pending, and Validated lets Update launch on its next check.
        /// </summary>
        Unchecked,
        Checking,
        Validated
    }

    // members
    [Header("Containers")]
    [SerializeField] private GameObject m_overallContainer = null;
    [SerializeField] private GameObject m_contentDetailsContainer = null;
    [SerializeField] private GameObject m_contentGiftContainer = null;

    [Header("Header")]
    [SerializeField] private Text m_labelRaceName = null;
    [SerializeField] private Text m_labelVSR = null;

    [Header("Loading")]
    [SerializeField] private FadeOutToDeactivate m_loadingFadeOut = null;
    [SerializeField] private GameObject m_loadingGameObject = null;

    [Header("Details Content")]
    [SerializeField] private UIValidator m_partnerCodeUIValidator = null;
    [SerializeField] private InputField m_inputfieldPartnerCode = null;
    [SerializeField] private GameObject m_partnerCodeContent = null;
    [SerializeField] private CanvasGroup m_inputPartnerCodeCanvasGroup = null;
    [SerializeField] private Shake m_partnerCodeErrorFeedback = null;
    [SerializeField] private ButtonScaleOnMouse m_playButton = null;
    [SerializeField] private Image m_raceCourseImage = null;
    [SerializeField] private Boat3DDisplay m_boat3DDisplay = null;
    [SerializeField] private ContentSetup m_contentSetup = default;
    [SerializeField] private RaceLogoSetup m_raceLogoSetup = default;
    /// <summary>
    /// Set to true once the boat model and its skin are applied, or when there is nothing to load;
    /// the _Show coroutine waits on it before hiding the loading indicator.
    /// </summary>
    private bool m_isBoatLoaded = false;

    [Header("Gift Content")]
    [SerializeField] private ButtonScaleOnMouse m_prepareBoatButton = null;
    [SerializeField] private AnimateAmount m_giftCreditsAnim = null;

    // privates
    private StateEnterRace m_stateEnterRace = null;
    /// <summary>
    /// Kept so Hide can unsubscribe from it and so a second successful check can reopen the same
    /// popup instead of opening a new one.
    /// </summary>
    private OverlayPopupBase m_popupPartnerCode = null;
    private PlayStatus m_playStatus = PlayStatus.Idle;
    private PartnerCodeStatus m_partnerCodeStatus = PartnerCodeStatus.Unchecked;

    // properties
    public bool IsShown { get { return m_overallContainer.activeSelf; }}

    /// <summary>
    /// Looks up the FSM only while the cache is null, and keeps null when the current state is not
    /// a StateEnterRace. Once a state is cached, it is returned without reading the FSM again.
    /// </summary>
    private StateEnterRace _State
    {
        get
        {
            if (m_stateEnterRace == null)
            {
                Game game = Game.Instance;
                FSM fsm = game != null ? game.FSM : null;
                m_stateEnterRace = fsm != null ? fsm.CurrState as StateEnterRace : null;
            }
            return m_stateEnterRace;
        }
    }

    /// <summary>
    /// Falls back to searching the scene by the "BoatPrep3D" tag when no display was assigned. A
    /// failed search is repeated on every access.
    /// </summary>
    private Boat3DDisplay _Boat3DDisplay
    {
        get
        {
            if (m_boat3DDisplay == null)
            {
                GameObject boat3DObj = GameObject.FindGameObjectWithTag("BoatPrep3D");
                if (boat3DObj != null)
                {
                    m_boat3DDisplay = boat3DObj.GetComponent<Boat3DDisplay>();
                }
            }
            return m_boat3DDisplay;
        }
    }

    //--------------------------------------------
    // Methods
    //--------------------------------------------
    protected override void OnAwake()
    {
        base.OnAwake();

        m_partnerCodeUIValidator.AddValidationListener(_OnValidatePartnerCode);

        m_playButton.AddClickListener(_OnPlayCommand);

        m_prepareBoatButton.AddClickListener(_OnEnterLegCommand);

        // Hide does more than hide the panels: when a Game and FSM exist, it also changes the FSM
        // to "StateInLobby".
        if (IsShown)
        {
            Hide();
        }
    }

    private void Update()
    {
        // Only a pending play request is processed; the partner-code check happens lazily here
        // rather than in the click handler.
        if (m_playStatus == PlayStatus.Asked)
        {
            if (m_partnerCodeStatus == PartnerCodeStatus.Checking)
            {
                return;
            }
            else if (m_partnerCodeStatus == PartnerCodeStatus.Unchecked)
            {
                // A visible section with a typed code starts a check. For a registered player this
                // sets Checking, so the Validated test below fails and launch waits for the popup.
                // For a guest it resets to Idle and Unchecked.
                if (m_partnerCodeContent.activeSelf && !string.IsNullOrEmpty(m_inputfieldPartnerCode.text))
                {
                    _OnValidatePartnerCode();
                }
                else
                {
                    // With no code section shown, or an empty field, nothing needs checking, so
                    // the request launches in this same frame.
                    m_partnerCodeStatus = PartnerCodeStatus.Validated;
                }
            }

	        // Reached either straight from the branch above or on a later frame after
	        // _OnPopupPartnerCodeHidden sets Validated.
	        if (m_partnerCodeStatus == PartnerCodeStatus.Validated)
            {
                m_playStatus = PlayStatus.Launched;
                _ShowGiftContent();
            }
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Public method.
    /// </summary>
    //--------------------------------------------
    public void Show(EnterRaceData raceData)
    {
        // Resets every panel, image and flag first, so data from a previously shown race never
        // stays visible while the new one loads.
        m_overallContainer.SetActive(true);
        m_contentGiftContainer.SetActive(false);
        m_contentDetailsContainer.SetActive(false);
        m_raceCourseImage.overrideSprite = null;
        m_raceCourseImage.gameObject.SetActive(false);
        m_isBoatLoaded = false;
        m_raceLogoSetup.Clear();

        m_labelRaceName.text = raceData.RaceInfos.raceName;
        m_labelVSR.text = raceData.RaceInfos.vsrRank.ToString();

        if (raceData.RaceInfos.hasCode)
        {
            m_partnerCodeContent.SetActive(true);
            // Trims the code and writes it back into raceData, but only when it is non-null,
            // thanks to the short-circuit. _EnablePartnerCode returns its argument, which picks
            // the branch. A missing or blank code leaves the field enabled and empty. A code such
            // as "  ABC " becomes "ABC" and is shown in a greyed, non-interactive field.
            m_inputfieldPartnerCode.text = _EnablePartnerCode(raceData.PartnerCode == null || (raceData.PartnerCode = raceData.PartnerCode.Trim()).Length == 0) ? null : raceData.PartnerCode;
        }
        else
        {
            m_partnerCodeContent.SetActive(false);
            m_inputfieldPartnerCode.text = null;
        }

        // Only sets the target; the count animation runs later in _ShowGiftContent.
        m_giftCreditsAnim.TargetAmount = raceData.RaceInfos.freeCredits;

        m_playStatus = PlayStatus.Idle;
        m_partnerCodeStatus = PartnerCodeStatus.Unchecked;

        if (_Boat3DDisplay != null) _Boat3DDisplay.Clear();
        // Stops any _Show coroutine still running from an earlier call before a new one starts, so
        // two loads never write to the same widgets.
        _StopLoading(true);

        StartCoroutine(_Show(raceData));
    }

    //--------------------------------------------
    /// <summary>
    /// Public method.
    /// </summary>
    //--------------------------------------------
    public void Hide()
    {
        if (Credit3DDisplay.Instance != null)
        {
            Credit3DDisplay.Instance.IsEnabled = false;
        }

        // The boat model is cleared here as well as in Show, so nothing from this race stays on
        // the 3D display after leaving.
        if (_Boat3DDisplay != null)
        {
            _Boat3DDisplay.Clear();
        }
        _StopLoading(true);

        // Unsubscribing keeps a popup that closes later from marking a code as Validated on a
        // screen that has been reset.
        if (m_popupPartnerCode != null)
        {
            m_popupPartnerCode.OnPopupHidden -= _OnPopupPartnerCodeHidden;
            m_popupPartnerCode = null;
        }

        // Re-enables the input and empties it, so the next Show starts from an editable field.
        _EnablePartnerCode(true, true);

        m_overallContainer.SetActive(false);
        m_contentDetailsContainer.SetActive(false);
        m_contentGiftContainer.SetActive(false);
        m_loadingGameObject.SetActive(false);
        m_raceCourseImage.overrideSprite = null;
        m_raceCourseImage.gameObject.SetActive(false);
        m_isBoatLoaded = false;

        m_playStatus = PlayStatus.Idle;
        m_partnerCodeStatus = PartnerCodeStatus.Unchecked;

        // Leaving this screen always returns the FSM to the lobby state when one is available.
        if (Game.Instance != null && Game.Instance.FSM != null) Game.Instance.FSM.ChangeState("StateInLobby");
    }

    //--------------------------------------------
    /// <summary>
    /// Public method.
    /// </summary>
    //--------------------------------------------
    public void ShowLoading()
    {
        // Turning the object off and then on makes Unity raise OnDisable and OnEnable again even
        // if it was already active, which restarts whatever the loading object plays on enable.
        m_loadingGameObject.SetActive(false);
        m_loadingGameObject.SetActive(true);
    }

    //--------------------------------------------
    /// <summary>
    /// Public method.
    /// </summary>
    //--------------------------------------------
    public void HideLoading()
    {
        // Acts only when the fade-out component's object is active. With the screen visible the
        // indicator fades out; otherwise the loading object is hidden at once.
        if (m_loadingFadeOut.gameObject.activeSelf)
        {
            if (m_overallContainer.activeSelf)
            {
                // let's just fade out the loading if we activated it...
                m_loadingFadeOut.Deactivate();
            }
            else
            {
                m_loadingGameObject.SetActive(false);
            }
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private IEnumerator _Show(EnterRaceData raceData)
    {
        // Each step yields, so the details, logo, course image and boat appear in this order while
        // the loading indicator stays up.
        ShowLoading();
        yield return m_contentSetup.Setup(raceData);

        m_contentDetailsContainer.SetActive(true);
        // When the details container has a MoveUIElementTo animation, the logo waits for its whole
        // duration so it is not set up while the panel is still sliding in.
        MoveUIElementTo contentAnimation = m_contentDetailsContainer.GetComponent<MoveUIElementTo>();
        if (contentAnimation != null)
        {
            yield return new WaitForSeconds(contentAnimation.TotalAnimationTimeS);
        }

        yield return m_raceLogoSetup.Setup(raceData.RaceInfos);

        string raceCourseImageUrl = raceData.RaceInfos.RaceImageUrlLarge;
        // A failed download gives a null texture, which hides the course image instead of keeping
        // an old sprite.
        yield return ImageUtils.LoadImage(raceCourseImageUrl, (Texture2D texture) =>
        {
            if (texture == null)
            {
                m_raceCourseImage.overrideSprite = null;
                m_raceCourseImage.gameObject.SetActive(false);
            }
            else
            {
                ImageUtils.SetTextureToImage(
                    texture, m_raceCourseImage,
                    setNativeSize: true, shouldPreserveAspect: true, pixelsPerUnit: 100f);
                m_raceCourseImage.gameObject.SetActive(true);
            }
        }, setNativeSize: true, preserveAspect: true);

        yield return new WaitForEndOfFrame();

        if (_Boat3DDisplay != null)
        {
            if (!string.IsNullOrEmpty(raceData.RaceInfos.boat.assetBundle))
            {
                // The prefab comes from the race boat's asset bundle. The callback passes it on
                // with the default skin id, and _OnBoatPrefabLoaded sets m_isBoatLoaded.
                yield return Game.Instance.BundleManager.LoadGameObjectCoroutine(raceData.RaceInfos.boat.assetBundle, raceData.RaceInfos.boat.BundleGameObjectName, (GameObject boatPrefab) =>
                {
                    _OnBoatPrefabLoaded(boatPrefab, raceData.RaceInfos.boat.defaultSkin);
                });
            }
            else
            {
                // With no bundle name there is nothing to load, so the display is emptied and
                // loading counts as finished.
                _Boat3DDisplay.Clear();
                m_isBoatLoaded = true;
            }
        }

        // m_isBoatLoaded is set only at the line above or in _OnBoatPrefabLoaded and its texture
        // callback. This wait keeps the loading indicator up until one of them sets it.
        yield return new WaitUntil(() => m_isBoatLoaded);

        HideLoading();
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _ShowGiftContent()
    {
        // Stops coroutines started on this component, including a _Show that has not finished,
        // before the details panel is swapped for the gift panel.
        _StopLoading(true);

        m_contentDetailsContainer.SetActive(false);
        m_contentGiftContainer.SetActive(true);
        if (Credit3DDisplay.Instance != null)
        {
            Credit3DDisplay.Instance.IsEnabled = true;
        }
        m_giftCreditsAnim.Play();
        if (SoundsManager.Instance != null)
        {
            // The coin sound is delayed by half a second relative to the credit animation started
            // just above.
            SoundsManager.Instance.TryPlaySoundDelayed(SoundAction.flippingCoin, 0.5f);
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _OnBoatPrefabLoaded(GameObject boatPrefab, string skinId)
    {
        // The load callback can arrive after Hide; when the screen is no longer shown, the prefab
        // is ignored.
        if (!m_overallContainer.activeSelf)
        {
            m_isBoatLoaded = false;
            return;
        }

        // Without a display there is nowhere to put the model, so loading is marked finished and
        // _Show can proceed.
        if (_Boat3DDisplay == null)
        {
            m_isBoatLoaded = true;
            return;
        }

        _Boat3DDisplay.SetModel(boatPrefab, useGenericProceduralAnims: true);

        BoatSkin boatSkin = new BoatSkin();
        // When the default skin resolves, loading finishes only in the texture callback, so the
        // loading indicator covers the texture swap too. Otherwise the bare model counts as
        // loaded.
        if (boatSkin.FromDefault(skinId))
        {
            _Boat3DDisplay.SetTexture(boatSkin.TextureSD, false, () => { m_isBoatLoaded = true; });
        }
        else
        {
            m_isBoatLoaded = true;
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _StopLoading(bool shouldStopCoroutines = true)
    {
        // Callers pass true so that any running _Show is stopped along with the indicator; false
        // would only hide the indicator.
        if (shouldStopCoroutines)
        {
            StopAllCoroutines();
        }
        HideLoading();
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private bool _EnablePartnerCode(bool value, bool shouldEmptyInputField = false)
    {
        // A disabled field is drawn at half opacity and ignores clicks and keyboard focus.
        // Returning the argument lets Show use the call inside a conditional expression.
        m_inputPartnerCodeCanvasGroup.alpha = value ? 1.0f : 0.5f;
        m_inputPartnerCodeCanvasGroup.blocksRaycasts = value;
        m_inputPartnerCodeCanvasGroup.interactable = value;
        if (shouldEmptyInputField)
        {
            m_inputfieldPartnerCode.text = null;
        }
        return value;
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _OnValidatePartnerCode()
    {
        // An empty field does nothing here. Update only calls this with non-empty text, and the
        // validator listener can call it with either.
        if (!string.IsNullOrEmpty(m_inputfieldPartnerCode.text))
        {
            // Guests cannot check codes: the request falls back to Idle, the field is cleared and
            // locked, and a guest branding popup is opened when a popup manager exists.
            if (!GameSparksManager.IsPlayerRegistered)
            {
                m_playStatus = PlayStatus.Idle;
                m_partnerCodeStatus = PartnerCodeStatus.Unchecked;
                _EnablePartnerCode(false, true);

                LobbyPopupManager lobbyPopupManager = Singleton<LobbyPopupManager>.Instance;
                if (lobbyPopupManager == null)
                {
                    return;
                }
                lobbyPopupManager.OpenPopupByTag("PopupGuestBranding");
            }
            else
            {
                // Setting Checking makes Update stop until a reply arrives; the field stays locked
                // but keeps its text.
                m_partnerCodeStatus = PartnerCodeStatus.Checking;
                _EnablePartnerCode(false, false);
                ShowLoading();

                // The same handler is passed for the success callback and both failure callbacks,
                // and it tells them apart by the response's error flags. The code is sent trimmed
                // and lower-cased with the cached state's race id.
                Game.Instance.GameSparksManager.CheckPartnerCode(
                    _OnResponsePartnerCode,
                    _State.RaceInfos.raceId, m_inputfieldPartnerCode.text.Trim().ToLower(),
                    _OnResponsePartnerCode, _OnResponsePartnerCode);
            }
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _OnResponsePartnerCode(ResponseCheckPartnerCode response)
    {
        // The indicator is hidden first, so it goes away on every outcome.
        HideLoading();

        if (response == null || response.HasGSErrors || response.HasRCError)
        {
            Debug.LogError("Error while recieving ResponseCheckPartnerCode".ColorTo("ff4000ff"));

            // A user-facing message is shown for GameSparks errors but not for RC errors. It goes
            // to the error log displayer when one exists, and otherwise to a generic OK popup.
            if (response != null && !response.HasRCError)
            {
                if (ErrorLogDisplayer.Instance == null)
                {
                    Singleton<LobbyPopupManager>.Instance.OpenPopupByTag(
                        "PopupInfoGeneric",
                        new PopupInfoParams(
                            PopupInfoOptionButtons.OKOnly,
                            "vro.app.general.ERROR", "ERROR",
                            null, response.ErrorMessageClean, true));
                }
                else
                {
                    ErrorLogDisplayer.Instance.Show(response.ErrorMessageClean);
                }
            }

            // After a failure, the field shakes, the status resets to Idle and Unchecked, and the
            // cleared field is re-enabled. The player must type again and press play again.
            m_partnerCodeErrorFeedback.Play(1.0f);
            m_playStatus = PlayStatus.Idle;
            m_partnerCodeStatus = PartnerCodeStatus.Unchecked;
            _EnablePartnerCode(true, true);
        }        
        else
        {
            // On success the field stays locked, and the code is only treated as Validated once
            // the partner popup is closed.
            _EnablePartnerCode(false, false);
            if (m_popupPartnerCode == null)
            {
                m_popupPartnerCode = Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupPartnerCode", response);
                if (m_popupPartnerCode != null)
                {
                    m_popupPartnerCode.OnPopupHidden += _OnPopupPartnerCodeHidden;
                }
                else
                {
                    // If no popup could be opened, the code is accepted at once so the play
                    // request is not left waiting.
                    _OnPopupPartnerCodeHidden();
                }
            }
            else
            {
                // A second successful check reuses the popup opened earlier, whose hidden handler
                // is still subscribed.
                Singleton<LobbyPopupManager>.Instance.OpenPopup(m_popupPartnerCode, response, 0f);
            }
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _OnPopupPartnerCodeHidden()
    {
        // Update picks this up on its next frame and launches the gift content.
        m_partnerCodeStatus = PartnerCodeStatus.Validated;
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _OnPlayCommand()
    {
        // Clicks while a request is Asked or Launched are ignored, so a single check runs per
        // request.
        if (m_playStatus == PlayStatus.Idle)
        {
            m_playStatus = PlayStatus.Asked;
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _OnEnterLegCommand()
    {
        // The code is lower-cased and trimmed, matching what was sent for checking. A null field
        // value is passed on as null.
        _OnEnterLegCommand(m_inputfieldPartnerCode.text != null ? m_inputfieldPartnerCode.text.ToLower().Trim() : null);
    }

    //--------------------------------------------
    /// <summary>
    /// Private method.
    /// </summary>
    //--------------------------------------------
    private void _OnEnterLegCommand(string partnerCode)
    {
        // Without a StateEnterRace as the current FSM state, the command does nothing.
        if (_State != null)
        {
            _State.EnterLeg(partnerCode);
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Definition of the struct <c>RaceLogoSetup</c>.
    /// </summary>
    //--------------------------------------------
    [System.Serializable]
    public struct RaceLogoSetup
    {
        [SerializeField]
        private Image m_image;

        [SerializeField]
        private ButtonScaleOnMouse m_button;

        [SerializeField]
        private GameObject m_gameobject;

        [SerializeField]
        private FadeInOnEnable m_fadeIn;

        /// <summary>
        /// Hides the logo, removes its sprite and disables its button, so a race without a logo
        /// shows nothing.
        /// </summary>
        public void Clear()
        {
            m_image.overrideSprite = null;
            m_button.IsEnabled = false;
            m_gameobject.SetActive(false);
        }

        public IEnumerator Setup(RaceLegInfos raceInfos)
        {
            // Starts from a cleared logo, so each early exit below leaves it hidden.
            Clear();

            if (!raceInfos.raceLogo)
            {
                yield break;
            }
            // The key passed for the URL is the enum member's name text, "_raceLogo", from
            // Enum.GetName.
            string logoUrl = raceInfos.GetRaceSponsorImageUrl(System.Enum.GetName(typeof(SponsorUrlType), SponsorUrlType._raceLogo));
            if (string.IsNullOrEmpty(logoUrl))
            {
                yield break;
            }

            bool isLogoImageLoaded = false;
            // Lambdas inside a struct member cannot use its instance fields, so the Image
            // reference is copied to a local for the callback below.
            Image imageCpy = m_image;
            yield return ImageUtils.LoadImage(logoUrl, (Texture2D texture) =>
            {
                if (texture == null)
                {
                    // A failed download still counts as finished, so the wait below ends. The logo
                    // object is then shown with the sprite that Clear removed.
                    isLogoImageLoaded = true;
                    return;
                }
                ImageUtils.SetTextureToImage(
                    texture, imageCpy,
                    setNativeSize: true, shouldPreserveAspect: true, pixelsPerUnit: 100f);
                isLogoImageLoaded = true;
            }, setNativeSize: true, preserveAspect: false);

            yield return new WaitUntil(() => isLogoImageLoaded);

            // Activation waits for the end of the frame, and the button stays disabled until the
            // fade-in time has passed.
            yield return new WaitForEndOfFrame();
            m_gameobject.SetActive(true);
            yield return new WaitForSeconds(m_fadeIn.TotalTimeS);
            // Without a link, the logo is shown but its button stays disabled.
            if (string.IsNullOrEmpty(raceInfos.raceLogoLink))
            {
                yield break;
            }
            m_button.IsEnabled = true;
            // Earlier listeners are removed first, so repeated setups don't stack several URL
            // openers on one click.
            m_button.RemoveAllClickListeners();
            m_button.AddClickListener(() =>
            {
                // Opens the link with a localized warning that the player is leaving for an
                // external page.
                Constants.OpenURL(
                   raceInfos.raceLogoLink,
                   true,
                   Localizator.Get("vro.app.general.Warning", "Warning"),
                   Localizator.Get("vro.app.general.externalPage", "You will be redirected to an external page"), "_blank");
            });
        }
    }

    //--------------------------------------------
    /// <summary>
    /// Definition of the struct <c>ContentSetup</c>.
    /// </summary>
    //--------------------------------------------
    [System.Serializable]
    public struct ContentSetup
    {
        [SerializeField]
        private DateSetup m_setupDateStart;

        [SerializeField]
        private DateSetup m_setupDateFinish;

        [SerializeField]
        private EstimationSetup m_setupEstimation;

        [SerializeField]
        private BoatStatsSetup m_setupBoatStats;

        [SerializeField]
        private Text m_labelNumSkippers;

        [SerializeField]
        private GameObject m_numSkippersContainer;

        //--------------------------------------------
        public IEnumerator Setup(EnterRaceData raceData)
        {
            RaceLegInfosDetails raceLegDetails = raceData.RaceInfos.RaceLegInfosDetails;

            // Each date prefers the DateTime value and falls back to the timestamp; a date with
            // neither hides its container.
            yield return m_setupDateStart.Setup(raceLegDetails.StartDateTime, raceLegDetails.StartDateTS);
            yield return m_setupDateFinish.Setup(raceLegDetails.CloseDateTime, raceLegDetails.CloseDateTS);
            m_setupEstimation.Setup(raceLegDetails.TotalDistanceMilesEstimated, raceLegDetails.TotalTimeS);
            // The bare yields spread the label work over separate frames.
            yield return null;
            m_setupBoatStats.Setup(raceData.RaceInfos.boat);
            yield return null;

            Game game = Game.Instance;
            Localizator localizator = game != null ? game.Localizator : null;
            // The skipper line is shown only for a positive count, prefixed with "= " and with no
            // decimals. It uses the localized "{0} skippers" pattern when a localizer exists, and
            // the English pattern otherwise.
            if (raceLegDetails.TotalNumSkippers > 0)
            {
                m_numSkippersContainer.SetActive(true);
                m_labelNumSkippers.text = localizator != null
                    ? "= " + string.Format(localizator.GetLoc("vro.app.general.skippersNb", "{0} skippers"),
                        VRStringUtils.FloatToString(raceLegDetails.TotalNumSkippers, 0).ToString())
                    : "= " + string.Format("{0} skippers", VRStringUtils.FloatToString(raceLegDetails.TotalNumSkippers, 0).ToString());
            }
            else
            {
                m_numSkippersContainer.SetActive(false);
            }
        }

        //--------------------------------------------
        [System.Serializable]
        public struct DateSetup
        {
            [SerializeField]
            private Text m_labelDate;

            [SerializeField]
            private GameObject m_dateContainer;

            /// <summary>
            /// The DateTime overload is tried first, and the timestamp only when it is null. When
            /// both are null the label is cleared and the container is hidden.
            /// </summary>
            public IEnumerator Setup(System.DateTime? dateNullable, long? dateTSNullable)
            {
                bool shouldActivateContainer = true;
                if (!_SetupDate(dateNullable, m_labelDate) && !_SetupDate(dateTSNullable, m_labelDate))
                {
                    m_labelDate.text = null;
                    shouldActivateContainer = false;
                }

                m_dateContainer.SetActive(shouldActivateContainer);

                yield return null;
            }

            private bool _SetupDate(System.DateTime? startDateNullable, Text label)
            {
                if (startDateNullable != null)
                {
                    // The value is converted to local time and formatted with the "g" pattern, the
                    // general short date and time.
                    label.text = TimeUtils.DateTimeToString(startDateNullable.Value.ToLocalTime(), "g");
                    return true;
                }
                return false;
            }

            private bool _SetupDate(long? timeStampNullable, Text label)
            {
                if (timeStampNullable != null)
                {
                    label.text = TimeUtils.TimeStampToDateTimeString(timeStampNullable.Value, "g");
                    return true;
                }
                return false;
            }
        }

        //--------------------------------------------
        [System.Serializable]
        public struct EstimationSetup
        {
            [SerializeField]
            private Text m_labelDist;

            [SerializeField]
            private Text m_labelTime;

            //--------------------------------------------
            public void Setup(int distMiles, long timeSeconds)
            {
                Game game = Game.Instance;
                PlayerPreferences userPreferences = game != null ? game.Preferences : null;
                bool isUsingMetric = userPreferences != null ? userPreferences.IsUsingMetric : false;

                Localizator localizator = game != null ? game.Localizator : null;
                if (localizator != null)
                {
                    float dist = isUsingMetric ? distMiles * 1.852f : distMiles;
                    m_labelDist.text = string.Format("{0} {1}",
                        VRStringUtils.FloatToString(dist, 0).ToString(),
                        localizator.GetLoc(isUsingMetric ? "vro.app.general.Km" : "vro.app.general.Mille", isUsingMetric ? "km" : "nm")).ToLower();
                }
                else
                {
                    float dist = isUsingMetric ? distMiles * 1.852f : distMiles;
                    m_labelDist.text = string.Format("{0} {1}", VRStringUtils.FloatToString(dist, 0).ToString(), (isUsingMetric ? "km" : "nm")).ToLower();
                }

                // The localizer may be null here; _SetupTime then falls back to the English unit
                // words.
                _SetupTime(timeSeconds, localizator);
            }

            //--------------------------------------------
            private void _SetupTime(long timeSeconds, Localizator localizator)
            {
                if (timeSeconds > 3599L)
                {
                    // days and day ?
                    if (timeSeconds > 86399L)
                    {
                        // Below 172800 s (two days) the singular is used and the count is forced
                        // to 1; from two days up the count is whole days.
                        string locFrPath = timeSeconds < 172800L ? "vro.app.general.Day" : "vro.app.general.Days";
                        string locEnPath = timeSeconds < 172800L ? "day" : "days";

                        m_labelTime.text = string.Format("{0} {1}",
                            VRStringUtils.FloatToString(timeSeconds < 172800L ? 1 : (float)((long)timeSeconds / 86400L), 0).ToString(),
                            localizator != null ? localizator.GetLoc(locFrPath, locEnPath) : locEnPath).ToLower();
                    }
                    else
                    {
                        // Below 7200 s (two hours) the singular is used with a count of 1; from
                        // 7200 s up to 86399 s the count is whole hours.
                        string locFrPath = timeSeconds < 7200 ? "vro.app.general.Hour" : "vro.app.general.Hours";
                        string locEnPath = timeSeconds < 7200 ? "hour" : "hours";

                        m_labelTime.text = string.Format("{0} {1}",
                            VRStringUtils.FloatToString(timeSeconds < 7200L ? 1 : (float)((long)timeSeconds / 3600L), 0).ToString(),
                            localizator != null ? localizator.GetLoc(locFrPath, locEnPath) : locEnPath).ToLower();
                    }
                }
                else // minute and minutes
                {
                    string locFrPath = timeSeconds < 120L ? "vro.app.general.Minute" : "vro.app.general.Minutes";
                    string locEnPath = timeSeconds < 120L ? "minute" : "minutes";
                    if (timeSeconds < 120L)
                    {
                        m_labelTime.text = string.Format("{0} {1}",
                            1,
                            localizator != null ? localizator.GetLoc(locFrPath, locEnPath) : locEnPath).ToLower();
                    }
                    else
                    {
                        // The long division truncates before formatting, so 179 s shows as 2
                        // minutes.
                        m_labelTime.text = string.Format("{0} {1}",
                            VRStringUtils.FloatToString(timeSeconds / 60L, 0).ToString(),
                            localizator != null ? localizator.GetLoc(locFrPath, locEnPath) : locEnPath).ToLower();
                    }
                }
            }
        }

        //--------------------------------------------
        [System.Serializable]
        public struct BoatStatsSetup
        {
            [SerializeField]
            private Text m_labelName;

            [SerializeField]
            private Text m_labelWidth;

            [SerializeField]
            private Text m_labelLength;

            [SerializeField]
            private Text m_labelHeight;

            [SerializeField]
            private Text m_labelDraught;

            [SerializeField]
            private Text m_labelWeight;

            [SerializeField]
            private Text m_labelMaxSpeed;

            [SerializeField]
            private Text m_labelUpwindSails;

            [SerializeField]
            private Text m_labelDownwindSails;

            //--------------------------------------------
            public void Setup(BoatInfos boatInfos)
            {
                // The stats are read from the boat's stats object and forwarded to the overload
                // below.
                Setup(boatInfos.label, boatInfos.stats.width, boatInfos.stats.length, boatInfos.stats.airDraught, boatInfos.stats.draught, boatInfos.stats.weight, boatInfos.stats.maxSpeed, boatInfos.stats.upwindSails, boatInfos.stats.downwindSails);
            }

            //--------------------------------------------
            public void Setup(string name, float width = float.NaN, float length = float.NaN, float airDraught = float.NaN, float draught = float.NaN, float weight = float.NaN, float maxSpeed = float.NaN, float upwindSails = float.NaN, float downwindSails = float.NaN)
            {
                if (string.IsNullOrEmpty(name))
                {
                    m_labelName.text = null;
                    m_labelName.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    m_labelName.text = name.ToUpper();
                    m_labelName.transform.parent.gameObject.SetActive(true);
                }

                Game game = Game.Instance;
                PlayerPreferences userPreferences = game != null ? game.Preferences : null;
                bool isUsingMetric = userPreferences != null ? userPreferences.IsUsingMetric : false;

                Localizator localizator = game != null ? game.Localizator : null;
                // The speed unit is appended with no space, from the localizer or the English
                // fallback: km/h for metric, kts otherwise.
                string speedStr = "{0}" + (localizator != null ? isUsingMetric ? localizator.GetLoc("vro.app.general.Kmh", "km/h")
                        : localizator.GetLoc("vro.app.general.Nds", "kts") : (isUsingMetric ? "km/h" : "kts"));

                _SetupLabel(width, "{0}m", m_labelWidth);
                _SetupLabel(length, "{0}m", m_labelLength);
                _SetupLabel(airDraught, "{0}m", m_labelHeight);
                _SetupLabel(draught, "{0}m", m_labelDraught);
                _SetupLabel(weight, "{0}kg", m_labelWeight);
                // Max speed is in knots and converted to km/h by 1.852 when metric is on; lengths
                // and weight keep fixed m, kg and m² units either way.
                _SetupLabel(isUsingMetric ? maxSpeed * 1.852f : maxSpeed, speedStr, m_labelMaxSpeed);
                _SetupLabel(upwindSails, "{0}m²", m_labelUpwindSails);
                _SetupLabel(downwindSails, "{0}m²", m_labelDownwindSails);
            }

            //--------------------------------------------
            private void _SetupLabel(float value, string format, Text label)
            {
                if (float.IsNaN(value))
                {
                    label.text = null;
                    label.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    label.text = string.Format(format, VRStringUtils.FloatToString(value, 2).ToString());
                    label.transform.parent.gameObject.SetActive(true);
                }
            }
        }
    }
}
