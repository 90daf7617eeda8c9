/*
 * Fills a popup with one race's details from EnterRaceData and lets the player enter it. The
 * _Setup coroutine fills the labels, enables or disables the start button, starts the champion
 * image download and loads the boat model onto a 3D display found by tag. The start button runs a
 * coroutine. For pay-per-play races it opens the full-pack popup and waits for a confirmed
 * purchase, then enters the race through the current StateEnterRace. The popup then closes without
 * leaving that state. _Reset removes the click listener added in _Setup and clears the labels.
 */
using System.Collections;
using Coffee.UIExtensions;
using strange.extensions.pool.api;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupEnterChallenge : OverlayPopupBase
{
	#region INSPECTOR
	[SerializeField] private Text m_labelRaceTitle;
	[SerializeField] private Text m_labelTitle;
	[SerializeField] private Text m_labelNbRegistered;
	[SerializeField] private Text m_labelDeparture;
	[SerializeField] private Text m_labelVSRRank;
    [SerializeField] private Text m_labelChampionSpeech;
	[SerializeField] private Text m_fullpackLabel;
	[SerializeField] private Text m_hintLabel;
	[SerializeField] private Text m_boatName;
    [SerializeField] private OverlayPopupBuyFullpack fullPackPopup;
	[SerializeField] private ButtonScaleOnMouse m_btnStart;
	[SerializeField] private Image m_raceImage;
    [SerializeField] private BoatDisplay defaultBoat;
    #endregion // INSPECTOR
    
    #region PRIVATE MEMBERS
    private StateEnterRace m_stateEnterRace;
	private bool partnerCodeValidated=false;
	private int partnerCodeResponse;
    private Boat3DDisplay boat3D;
	#endregion // PRIVATE MEMBERS

    /// <summary>
    /// Casts the popup's data. Data that is not an EnterRaceData throws here.
    /// </summary>
    private EnterRaceData _Data
	{
		get
		{
            return (EnterRaceData)Data;
		}
	}
	
	/// <summary>
	/// Looked up lazily and cached only once found. While the current FSM state is not a
	/// StateEnterRace, this stays null and is retried on the next access. After it is cached, later
	/// state changes are not seen.
	/// </summary>
	private StateEnterRace _State
	{
		get
		{
		    if (m_stateEnterRace == null)
		    {
		        var game = Game.Instance;
                m_stateEnterRace = (game != null && game.FSM != null) ? game.FSM.CurrState as StateEnterRace : null;
		    }
			return m_stateEnterRace;
		}
	}

    /// <summary>
    /// Searched for by the "BoatPrep3D" tag on each access until one is found, then cached.
    /// </summary>
    private Boat3DDisplay Boat3D
    {
        get
        {
            if (boat3D == null)
            {
                var goBoat3D = GameObject.FindGameObjectWithTag("BoatPrep3D");
                if (goBoat3D != null)
                {
                    boat3D = goBoat3D.GetComponent<Boat3DDisplay>();
                }
            }
            return boat3D;
        }
    }

    public override void Open(object data, float delayS = 0)
    {
        // Returns early when already open, so a second call does not open the popup again over
        // itself.
        if (IsOpen)
        {
            return;
        }
        
        base.Open(data, delayS);
    }

    protected override IEnumerator _Setup(object data = null)
    {
        yield return base._Setup(data);

        // This listener is removed in _Reset, so each setup adds exactly one.
        m_btnStart.AddClickListener(_OnBtnStartClick);

        m_labelRaceTitle.text = _Data.RaceInfos.legName;
        
        // The start date is divided by 1000 before formatting, so it is treated as milliseconds,
        // for example 1500000000000 becomes 1500000000 seconds.
        long ts = (long)_Data.RaceInfos.startDate / 1000;
        string date = TimeUtils.TimeStampToDateTimeString(ts, "d");
        string time = TimeUtils.TimeStampToDateTimeString(ts, "t");

        m_labelDeparture.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.information.descMain2", "Start on {0} at {1}"),
			date,
			time
		);

        // A rank of zero or below is shown as "-".
        m_labelVSRRank.text = (_Data.RaceInfos.vsrRank > 0)? _Data.RaceInfos.vsrRank.ToString() : "-";

        m_labelChampionSpeech.text = Game.Instance.Localizator.GetLoc("vro.app.information." + _Data.RaceInfos.challengeLocKey + "_speech", string.Empty); ;

        m_hintLabel.text = Game.Instance.Localizator.GetLoc("vro.app.information." + _Data.RaceInfos.challengeLocKey + "_hint", string.Empty);

        // The label is shown only when nbRegistered is positive, but the count it displays is
        // nbTotalSkippers.
        if (_Data.RaceInfos.nbRegistered > 0)
        {
            m_labelNbRegistered.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.information.nbRegistered", "Already {0} skippers!"), VRStringUtils.FormatInt(_Data.RaceInfos.nbTotalSkippers));
        }
        else
        {
            m_labelNbRegistered.text = string.Empty;
        }

        // For pay-per-play races, the start button is disabled once the server's current Unix time
        // in seconds passes earlyBirdLimit / 1000. For example, a limit of 5000000 allows starting
        // up to second 5000.
        if (_Data.RaceInfos.payPerPlay)
        {
            m_fullpackLabel.gameObject.SetActive(true);
            m_fullpackLabel.text = Game.Instance.Localizator.GetLoc("vro.app.information.challengeOpenLabel", string.Empty); ;

            //Early bird
            if (TimeUtils.UnixTimeStampNowServer > _Data.RaceInfos.earlyBirdLimit / 1000)
                m_btnStart.IsEnabled = false;
            else
                m_btnStart.IsEnabled = true;
        }
        else
        {
            m_fullpackLabel.gameObject.SetActive(false);
            m_btnStart.IsEnabled = true;
        }

        LoadChampionImage();

        SetupBoatPanel();

        yield return null;
    }

	public void LoadChampionImage()
	{
		//Get last time image was updated from player prefs
		string lastUpdateTime = PlayerPrefs.GetString(_Data.RaceInfos.LastUpdateTSPlayerPrefKey, null);
        long lastUpdateTS;

        // A missing or non-numeric stored value counts as 0, which forces a reload whenever the
        // race has any positive LastUpdateTS.
        if (string.IsNullOrEmpty(lastUpdateTime) || !long.TryParse(lastUpdateTime, out lastUpdateTS))
        {
            lastUpdateTS = 0;
        }

		//If server timestamp is newer that timestamp from player prefs, we need to reload the image from server with updateTime
		bool forceReload = lastUpdateTS < _Data.RaceInfos.LastUpdateTS;
		
		//Attempt to download new image
		StartCoroutine(ImageUtils.LoadImage(string.Format("{0}?t={1}", _Data.RaceInfos.ChampionImageUrl, lastUpdateTime), delegate (Texture2D texture)
	       {
				// The download can finish after the popup is hidden, so the result is dropped in
				// that case. A null texture clears the image.
				if(!IsShown)
				{
					return;
				}

				if (texture != null)
				{
					ImageUtils.SetTextureToImage(texture, m_raceImage, false, false, 100, true);
				}
				else
				{
					m_raceImage.sprite = null;
				}
	       }, true, true, false, forceReload
	       ));
    }

	private void SetupBoatPanel()
	{
		// Races with an asset bundle load their model asynchronously. Races without one use the
		// scene's default boat and show no boat name.
		if (!string.IsNullOrEmpty(_Data.RaceInfos.boat.assetBundle))
		{
			m_boatName.text = _Data.RaceInfos.boat.label;
			StartCoroutine(Game.Instance.BundleManager.LoadGameObjectCoroutine(_Data.RaceInfos.boat.assetBundle, _Data.RaceInfos.boat.BundleGameObjectName, go => OnBoatGameObject(go, _Data.RaceInfos.boat.defaultSkin)));
        }
        else
        {
            m_boatName.text = string.Empty;

            if (defaultBoat)
            {
                OnBoatGameObject(defaultBoat.gameObject, _Data.RaceInfos.boat.defaultSkin);
            }
            else
            {
                Debug.LogError("Loading default boat failed: none found");
            }
        }
	}

    private void OnBoatGameObject(GameObject loadedBoat, string defaultSkin)
    {
        // define model
        if (loadedBoat != null)
        {
            // A null model skips SetModel, but the default skin is still applied to whatever model
            // the display already holds.
            Boat3D.SetModel (loadedBoat, float.NaN, true, true);
        }

        BoatSkin skinData = new BoatSkin();
            if (skinData.FromDefault(defaultSkin))
            {
                Boat3D.SetTexture(skinData.TextureSD, false, null);
            }
    }
    protected override void _Reset()
    {
        base._Reset();

        m_labelTitle.text = null;
        m_labelDeparture.text = null;

        // Without this removal, reopening the popup would stack another start handler on the
        // button.
        m_btnStart.RemoveClickListener(_OnBtnStartClick);
        m_labelTitle.text = null;
        m_labelVSRRank.text = null;
        m_raceImage.sprite = null;
    }

    public override void Hide(bool shouldForce)
    {
        base.Hide(shouldForce);
    }

    private void _OnBtnStartClick()
    {
        StartCoroutine(startRace());
    }

    private IEnumerator startRace()
    {
        if (_State != null)
        {
            if (_Data.RaceInfos.payPerPlay)
            {
                //Open pay per play popup if payPerPlay is true
                LobbyPopupManager.Instance.OpenPopup(fullPackPopup, false, 0f);

                // Waits for as long as it takes, with no timeout, until the full-pack popup
                // reports a confirmed purchase.
                yield return new WaitUntil(() => fullPackPopup.isPurchaseConfirmed == true);

                _State.EnterChallenge();
            }
            else {
                //null or empty partner code
                _State.EnterLeg(null);
            }
            // Passing false closes the popup without exiting the StateEnterRace, so the race just
            // entered is kept.
            _DoClose(false);
        }
        yield return null;
    }

	private void _DoClose(bool shouldExitState = true)
	{
	    // By default, closing also exits the current StateEnterRace, if one was found.
	    if (shouldExitState && _State != null)
		{
			_State.Exit(false);
		}

		Close();
	}
}
