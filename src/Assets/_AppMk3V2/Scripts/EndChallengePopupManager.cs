/*
 * Drives the end-of-challenge results popup. Open asks the GameSparks manager for end-of-leg or
 * end-of-record results, and the matching callback fills the labels through SetupPopup before
 * opening the OverlayPopupEndChallenge. A claim button calls ClaimCredits; its response updates
 * the cached balance, marks the reward paid, rebuilds the popup without resetting the credit
 * counter, and spawns magnetables whose callback, OnCreditsCollision, raises that counter.
 * isCallingService keeps one request in flight at a time, and alreadyOpenedPopup stops results
 * from being fetched again once they have been shown. Race data and the 3D boat view are looked up
 * lazily and cached.
 */
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

public class EndChallengePopupManager : Singleton<EndChallengePopupManager>
{
    #region Variables

    #region Credits

    /// <summary>
    /// Passed unchanged, together with creditsSpawnedMinMax, to SpawnABunchOfMagnetables when the
    /// leg reward is claimed; this class does no arithmetic on either value.
    /// </summary>
    [SerializeField] private float creditsShownRatio = 10f;
    [SerializeField] private Vector2 creditsSpawnedMinMax = new Vector2(5f, 50f);
    #endregion Credits
    #endregion Variables

    #region Custom getters

    /// <summary>
    /// Finds the Boat3DDisplay on the object tagged BoatPrep3D on first use and caches it. While no
    /// such object exists it returns null and searches again on the next read, and OnBoatGameObject
    /// uses the result without a null check.
    /// </summary>
    private Boat3DDisplay Boat3D
    {
        get
        {
            if (boat3D == null)
            {
                GameObject bo3DPrepGo = GameObject.FindGameObjectWithTag("BoatPrep3D");
                if (bo3DPrepGo != null)
                {
                    boat3D = bo3DPrepGo.GetComponent<Boat3DDisplay>();
                }
            }
            return boat3D;
        }
    }
    /// <summary>
    /// Boat state held by the in-game state's race data. The null-conditional chain yields null
    /// when either the state or its race data is missing, so callers test for null before touching
    /// balance.
    /// </summary>
    private ResponseGetBoatState _CurrentBoatState
    {
        get { return _RaceData?.CurrentBoatState; }
    }
    private EnterRaceData _RaceData
    {
        get { return _State?.EnterRaceData; }
    }
    /// <summary>
    /// Caches the FSM's current state the first time that state is a StateInGame. If the current
    /// state is another type, the cast gives null and the lookup repeats on the next read; once
    /// cached, the value is kept even after the FSM changes state.
    /// </summary>
    private StateInGame _State
    {
        get
        {
            if (stateInGame == null)
            {
                Game game = Game.Instance;
                FSM fsm = game != null ? game.FSM : null;
                stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
            }
            return stateInGame;
        }
    }
    #endregion // Custom getters

    #region Unity methods
    /// <summary>
    /// Resets the request flags and the claim type. The VSR info text is localized once here, with
    /// a fallback text, and captured by the click handler, so every click shows that same string.
    /// </summary>
    private void Start()
    {
        alreadyOpenedPopup = false;
        isCallingService = false;
        lastCreditType = string.Empty;

        if (VsrInfoButton != null && VsrInfoBubble != null)
        {
            VsrInfoBubble.Hide();
            string bubbleText = Game.Instance.Localizator.GetLoc("vro.app.ranking.vsrInfo", "Le classement VSR permet de mesurer votre progression globale sur le jeu");
            VsrInfoButton.AddClickListener(() => VsrInfoBubble.Show(bubbleText));
        }
    }
    #endregion // Unity methods

    #region OverlayPopup methods

    /// <summary>
    /// Starts fetching results for the current race and leg. It returns at once while a request is
    /// pending or after a result has already been displayed, so repeated calls cannot stack
    /// requests or reopen the popup.
    /// </summary>
    public void Open()
    {
        if (alreadyOpenedPopup || isCallingService)
        {
            return;
        }

        State state = Game.Instance.FSM.CurrState;
        if (state == null)
        {
            return;
        }

        // Record races use the record endpoint and show the record info container; every other
        // race type uses the leg endpoint and the leg container.
        bool isRecord = state.RaceInfos.raceType == RaceType.record;

        m_raceInfosContainerLeg.SetActive(!isRecord);
        m_raceInfosContainerRecord.SetActive(isRecord);

        int raceId = state.RaceInfos.raceId;
        int legNum = state.RaceInfos.legNum;

        if (isRecord)
        {
            Game.Instance.GameSparksManager.GetEndRecordInfos(_OnGetResponseEndRecordInfos, raceId, legNum, true);
        }
        else
        {
            Game.Instance.GameSparksManager.GetEndLegInfos(GetResponseEndLegInfos, raceId, legNum);
        }

        // Cleared by whichever callback answers; until then ClaimCredits also returns early.
        isCallingService = true;
    }

    #endregion // OverlayPopup methods

    #region GameSparks callbacks

    /// <summary>
    /// On failure alreadyOpenedPopup stays false, so a later Open can try again; on success it is
    /// set before SetupPopup, so further Open calls are ignored.
    /// </summary>
    private void GetResponseEndLegInfos(ResponseGetEndLegInfos response)
    {
        isCallingService = false;
        if (response == null || response.HasRCError || response.HasGSErrors || !response.IsValid)
        {
            Debug.LogError("[EndRacePopupManager][GetResponseEndLegInfos] Error while trying to get EndLegInfos".ColorTo("ff4000ff"), this);
        }
        else
        {
            alreadyOpenedPopup = true;
            SetupPopup(response);
        }
    }

    /// <summary>
    /// Record results are converted to the leg response type so that both kinds of race go through
    /// the single SetupPopup path.
    /// </summary>
    private void _OnGetResponseEndRecordInfos(ResponseGetRecordEndInfos response)
    {
        isCallingService = false;
        if (response == null || response.HasRCError || response.HasGSErrors || !response.IsValid)
        {
            Debug.LogError("[EndRacePopupManager][_OnGetResponseEndRecordInfos] Error while trying to get EndRecordInfos", this);
        }
        else
        {
            alreadyOpenedPopup = true;
            SetupPopup(response.ToResponseGetEndLegInfos());
        }
    }

    /// <summary>
    /// Fills the popup from a results response and opens it. The response is stored in
    /// responseLegInfos so that GetResponseClaimCredits can set its paid flag and call this method
    /// again with changePlayerbalance false; that leaves the credit counter as it is for the
    /// magnetable animation to add to. When PlayersManager.Me is null, nothing is filled and the
    /// popup is not opened.
    /// </summary>
    private void SetupPopup(ResponseGetEndLegInfos response, bool changePlayerbalance = true)
    {
        PlayerMe me = Game.Instance.PlayersManager.Me;
        Localizator loc = Game.Instance.Localizator;
        PlayerPreferences pref = Game.Instance.Preferences;

        responseLegInfos = response;

        if (me != null)
        {
            if (_CurrentBoatState != null && changePlayerbalance) //needs to check if user has completed any leg.
            {
                credits.Setup(_CurrentBoatState.balance.player, false);
            }

            userNameLabel.text = Game.Instance.PlayerDetails.DisplayName;
            VRStringUtils.FormatRank(response.rank, loc, rankLabel, null, Game.Instance.Localizator.GetLoc("vro.app.ranking.myRankingEmptyGeneric"));
            temporaryRankLabel.SetActive(response.tempRank);

            // Distance arrives in nautical miles and is multiplied by 1.852 for metric users, so
            // 100 becomes 185.2 followed by the km label. Otherwise the raw value is shown with
            // the miles label.
            distanceLabel.text = VRStringUtils.FloatToString(pref.IsUsingMetric ? response.distanceFromStart * 1.852f : response.distanceFromStart)
                + " " + (pref.IsUsingMetric ? loc.GetLoc("vro.app.general.Km") : loc.GetLoc("vro.app.general.Mille"));

            int nbRaceTimeLabels = raceTimeLabels != null ? raceTimeLabels.Length : 0;

            if (nbRaceTimeLabels > 0)
            {
                // A raceTime of zero or less shows "-" on every label; otherwise it is divided by
                // 1000 before FormatDuration. Null entries in the label array are skipped.
                string raceTimeStr = response.raceTime > 0 ? VRStringUtils.FormatDuration(response.raceTime / 1000, loc) : "-";

                for (int i = 0; i < nbRaceTimeLabels; i++)
                {
                    Text tile = raceTimeLabels[i];
                    if (tile == null)
                    {
                        continue;
                    }
                    tile.text = raceTimeStr;
                }
            }

            if (VsrPointsLabel != null)
            {
                // A provisional rank shows a pending text instead of a points value.
                if (response.tempRank)
                {
                    VsrPointsLabel.text = loc.GetLoc("vro.app.ranking.vsrPointsTemporary", "En cours d'attribution");
                }
                else
                {
                    // The magnitude is formatted and the sign is added by hand along with a
                    // colour. With the default template, -12 gives "- 12 points" in red and 40
                    // gives "+ 40 points" in green; 0 gets no sign and keeps the label's current
                    // colour.
                    VsrPointsLabel.text = string.Format(
                        loc.GetLoc("vro.app.information.pointsLabel", "{0} points"),
                        VRStringUtils.FormatInt(Mathf.Abs(response.vsrPoints)));

                    if (response.vsrPoints > 0)
                    {
                        VsrPointsLabel.text = "+ " + VsrPointsLabel.text;
                        VsrPointsLabel.color = ColorExtensions.PositiveGreen;
                    }
                    if (response.vsrPoints < 0)
                    {
                        VsrPointsLabel.text = "- " + VsrPointsLabel.text;
                        VsrPointsLabel.color = ColorExtensions.NegativeRed;
                    }
                }
            }


            temporaryResultContainer.SetActive(response.tempRank);
            definitiveResultContainer.SetActive(!response.tempRank);

            // If the champion's last calculation date is later than the player's boat state, the
            // win text is shown. Otherwise a champion still racing blanks the label, and every
            // other case, including a player who has not arrived, gets the lose text. Both texts
            // use keys built from the race's challengeLocKey plus _win or _lose.
            if (me.State == StateInRace.arrived)  //we are in the case where the leg has ended but the race was not finished
            {
                if (response.championLastCalcDate > me.BoatState.lastCalcDate)
                {
                    championLabel.text = Game.Instance.Localizator.GetLoc("vro.app.information." + _RaceData.RaceInfos.challengeLocKey + "_win");
                }
                else if (response.championState == StateInRace.racing)//already up to date (last boatState was the good one)
                {
                    championLabel.text = string.Empty;
                }
                else
                {
                    championLabel.text = Game.Instance.Localizator.GetLoc("vro.app.information." + _RaceData.RaceInfos.challengeLocKey + "_lose");
                }
            }
            else
            {
                championLabel.text = Game.Instance.Localizator.GetLoc("vro.app.information." + _RaceData.RaceInfos.challengeLocKey + "_lose");
            }

            // The reward text and amount are written only for a final rank. With a provisional
            // rank, wonCredits keeps its previous value, while the claim button below still
            // depends on wonCreditsPaid alone.
            if (!response.tempRank)
            {
                if (response.wonCreditsPaid)
                {
                    creditWonLabel.text = Game.Instance.Localizator.GetLoc("vro.app.information.CreditRaceEndRewardGet", "VOUS AVEZ GAGNÉ");
                }
                else
                {
                    creditWonLabel.text = Game.Instance.Localizator.GetLoc("vro.app.information.CreditdRaceEndReward", "VOUS GAGNEZ");
                }
                creditNbLabel.text = VRStringUtils.FloatToString(response.wonCreditsValue, 0u);
                wonCredits = response.wonCreditsValue;
            }

            raceWonBtn.SetActive(!response.wonCreditsPaid);

            // A boat with an asset bundle name is loaded asynchronously and applied in the
            // coroutine's callback. Without a bundle name the default boat model is applied at
            // once, and with neither only an error is logged.
            string boat3DName = me.BoatState.boat.BundleGameObjectName;
            bool isValidAssetBundle = !string.IsNullOrEmpty(me.BoatState.boat.assetBundle);
            if (isValidAssetBundle)
            {
                StartCoroutine(
                    Game.Instance.BundleManager.LoadGameObjectCoroutine(
                        me.BoatState.boat.assetBundle,
                        boat3DName,
                        (GameObject go) => OnBoatGameObject(go, me.BoatState, boat3DName)
                    )
                );
            }
            else if (defaultBoat != null)
            {
                OnBoatGameObject(defaultBoat.gameObject, me.BoatState);
            }
            else
            {
                Debug.LogError("Loading default boat failed: none found");
            }

            // openedShopOnce limits the shop popup to one opening per manager, because SetupPopup
            // runs again after each claim.
            if (!string.IsNullOrEmpty(response.shopUrl) && !openedShopOnce)
            {
                openedShopOnce = true;
                OverlayPopupEndRaceShop.EndRaceShopData endRaceShopData = new OverlayPopupEndRaceShop.EndRaceShopData(response.shopUrl, response.shopImageUrl, response.shopDescKey);
                LobbyPopupManager.Instance.OpenPopupByTag("PopupEndRaceShop", endRaceShopData);
            }

            // Opened last, after all labels have been set.
            popup.Open();
        }
    }

    /// <summary>
    /// Swaps in the loaded model when one is given, then applies the skin texture whenever
    /// BoatSkin.FromDefault succeeds for the boat's skin_id. A null model therefore still gets the
    /// skin applied to the current model.
    /// </summary>
    private void OnBoatGameObject(GameObject loadedBoat, DataBoatState state, string boatName = null)
    {
        if (loadedBoat != null)
        {
            Boat3D.SetModel(loadedBoat);
        }

        BoatSkin itemSkin = new BoatSkin();

        if (itemSkin.FromDefault(state.boat.skin_id))
        {
            Boat3D.SetTexture(itemSkin.TextureSD);
        }
    }

    /// <summary>
    /// Asks the server to pay out the reward of the given type for the current race and leg, and is
    /// ignored while another request is pending. The type is remembered so the response handler
    /// knows which reward was claimed.
    /// </summary>
    public void ClaimCredits(string type)
    {
        State state = Game.Instance.FSM.CurrState;
        if (state == null || isCallingService)
        {
            return;
        }

        int raceId = state.RaceInfos.raceId;
        int legNum = state.RaceInfos.legNum;
        lastCreditType = type;

        Game.Instance.GameSparksManager.ClaimCredits(GetResponseClaimCredits, raceId, legNum, type);

        isCallingService = true;
    }

    /// <summary>
    /// Replaces the cached boat state's balance with the server's balance. The popup is rebuilt and
    /// the magnetables are spawned only when the claim type was "leg" and results are already held;
    /// the spawned magnetables report back through OnCreditsCollision.
    /// </summary>
    public void GetResponseClaimCredits(ResponseClaimCredits response)
    {
        isCallingService = false;
        if (response == null || response.HasRCError || response.HasGSErrors)
        {
            Debug.LogError("Error while trying to get OnPurchaseActionResponse");
        }
        else
        {
            if (_CurrentBoatState != null)
            {
                _CurrentBoatState.balance = response.balance;
            }

            if (responseLegInfos != null && lastCreditType == "leg") //leg or records (end of leg or whole champ records)
            {
                responseLegInfos.wonCreditsPaid = true;
                SetupPopup(responseLegInfos, false);
                if (creditsLegSource != null)
                {
                    creditsLegSource.SpawnABunchOfMagnetables(wonCredits, creditsShownRatio, creditsSpawnedMinMax, this, OnCreditsCollision);
                }
            }
        }
    }

    /// <summary>
    /// Callback handed to SpawnABunchOfMagnetables. It adds the reported amount to the credit
    /// counter, which SetupPopup left unchanged during the rebuild.
    /// </summary>
    public void OnCreditsCollision(int creditsAdded)
    {
        credits.Amount += creditsAdded;
    }
    #endregion // GameSparks callbacks

    #region Variables

    #region OverlayPopup Variables

    [SerializeField] private OverlayPopupEndChallenge popup;
    #endregion // OverlayPopup Variables

    #region Credits
    [Header("Credits")]
    [SerializeField] private CreditAmountDisplay credits;
    #endregion // Credits

    #region Info panel
    [Header("Info panel")]
    [SerializeField] private Text userNameLabel;
    [SerializeField] private Text rankLabel;
    [SerializeField] private GameObject temporaryRankLabel;
    [SerializeField] private Text distanceLabel;
    [SerializeField] private Text[] raceTimeLabels;
    #endregion //Info panel
    [SerializeField] GameObject m_raceInfosContainerLeg;
    [SerializeField] GameObject m_raceInfosContainerRecord;

    [Header("VSR")]
    [SerializeField] private Text VsrPointsLabel;
    [SerializeField] private ButtonScaleOnMouse VsrInfoButton;
    [SerializeField] private WarningBubble VsrInfoBubble;

    #region Boat display panel
    [Header("Boat display panel")]
    [SerializeField] private GameObject definitiveResultContainer;
    [SerializeField] private Text creditWonLabel;
    [SerializeField] private Text creditNbLabel;
    [SerializeField] private GameObject temporaryResultContainer;
    [SerializeField] private GameObject raceWonBtn;
    [SerializeField] private MagnetableSource creditsLegSource;
    #endregion // Boat display panel

    #region Boat 3D models
    [SerializeField] private BoatDisplay defaultBoat;
    #endregion // Boat 3D models

    /// <summary>
    /// Set once a results response succeeds and cleared only in Start, so Open fetches results at
    /// most once per manager lifetime after a success.
    /// </summary>
    private bool alreadyOpenedPopup;
    /// <summary>
    /// True from the moment a results or claim request is sent until its callback runs; both Open
    /// and ClaimCredits return early while it is set.
    /// </summary>
    private bool isCallingService;
    /// <summary>
    /// Claim type of the last request, compared with "leg" in GetResponseClaimCredits.
    /// </summary>
    private string lastCreditType;
    private int cardsCredits;
    /// <summary>
    /// Reward amount from the last final-rank results, used as the total to spawn after a leg
    /// claim.
    /// </summary>
    private int wonCredits;
    /// <summary>
    /// Last results passed to SetupPopup, reused to rebuild the popup after a claim.
    /// </summary>
    private ResponseGetEndLegInfos responseLegInfos;
    private Boat3DDisplay boat3D;
    private StateInGame stateInGame;
    private bool openedShopOnce;
    /// <summary>
    /// Shows the win, lose or empty challenge outcome text chosen in SetupPopup.
    /// </summary>
    [SerializeField] Text championLabel;
    #endregion // Variables
}
