/*
 * Runs the pre-race popup. It fills the labels and the image from the RaceInfos in EnterRaceData,
 * lets the player enter an optional partner code and checks that code through
 * GameSparksManager.CheckPartnerCode. It then hands the result to StateEnterRace.EnterLeg. The
 * fields partnerCodeValidated, partnerCodeResponse and partnerCredits hold the state shared
 * between the input listener, the server response handler and the startRace coroutine. _Setup adds
 * listeners that _Reset removes, so the two must stay paired.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OverlayPopupEnterRace : OverlayPopupBase
{
	[SerializeField]
	private Text m_labelRaceTitle;

	[SerializeField]
	private Text m_labelTitle;

	[SerializeField]
	private Text m_labelNbRegistered;

	[SerializeField]
	private Text m_labelDescMain;

	[SerializeField]
	private Text m_labelVSRRank;

	[SerializeField]
	private Text m_labelCaptionPartner;

	[SerializeField]
	private Text m_labelDescCredits;

	[SerializeField]
	private Text m_labelCaptionCredits;

	[SerializeField]
	private Text m_labelBtnStart;

	[SerializeField]
	private Text m_labelInputPlaceholderPartner;

	[SerializeField]
	private Text m_labelDescCreditsCaption;

	[SerializeField]
	private ButtonScaleOnMouse m_btnStart;

	[SerializeField]
	private ButtonScaleOnMouse m_btnCheckCodePartner;

	[SerializeField]
	private InputField m_inputfieldPartner;

	[SerializeField]
	private Image m_raceImage;

	[SerializeField]
	private Image m_raceImageFrame;

	[SerializeField]
	private CreditAmountDisplay m_freeCreditDisplay;

	private StateEnterRace m_stateEnterRace;

	private bool partnerCodeValidated;

	private long partnerCredits;

	private int partnerCodeResponse;

	/// <summary>
	/// Assumes the data passed to Open is an EnterRaceData; any other type throws an
	/// InvalidCastException on access.
	/// </summary>
	private EnterRaceData _Data => (EnterRaceData)base.Data;

	private StateEnterRace _State
	{
		get
		{
			// A null result is not cached, so the lookup runs again on the next access until the
			// current FSM state is a StateEnterRace.
			if (m_stateEnterRace == null)
			{
				Game instance = Game.Instance;
				FSM fSM = (instance != null) ? instance.FSM : null;
				m_stateEnterRace = ((fSM != null) ? (fSM.CurrState as StateEnterRace) : null);
			}
			return m_stateEnterRace;
		}
	}

	public override void Open(object data, float delayS = 0f)
	{
		// Calls to Open while the popup is already open are ignored, so _Setup runs only once per
		// opening.
		if (!base.IsOpen)
		{
			base.Open(data, delayS);
		}
	}

	public override void Close()
	{
		// A validated code in the field triggers a confirmation popup. OK closes through _DoClose
		// with its default, which also exits the state. Cancel leaves the popup open.
		if (!string.IsNullOrEmpty(m_inputfieldPartner.text) && partnerCodeValidated)
		{
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel, "vro.app.information.brandingCodeCancelTitle", "Warning", "vro.app.information.brandingCodeCancelContent", "If you don't enter the race now, your branding code will not be taken into account", _error: false, null, null, delegate(bool choice)
			{
				if (choice)
				{
					_DoClose();
				}
			}));
		}
		else
		{
			_DoClose(shouldExitState: true);
		}
	}

	protected override System.Collections.IEnumerator _Setup(object data = null)
	{
		yield return base._Setup(data);
		m_btnStart.AddClickListener(_OnBtnStartClick);
		// Clears partnerCredits on each setup, so credits from an earlier opening are never added
		// to the display.
		partnerCredits = 0L;
		m_btnCheckCodePartner.IsEnabled = false;
		// A non-empty code that is not yet validated enables the check button and blocks start, so
		// the code must be checked first. An empty field or an already validated code restores
		// start.
		m_inputfieldPartner.onValueChanged.AddListener(delegate(string newCode)
		{
			if (newCode != null && newCode.Length > 0 && !partnerCodeValidated)
			{
				m_btnCheckCodePartner.IsEnabled = true;
				m_btnStart.IsEnabled = false;
			}
			else
			{
				m_btnCheckCodePartner.IsEnabled = false;
				m_btnStart.IsEnabled = true;
			}
		});
		// A code supplied in the data is locked in the field and marked validated without a server
		// call here; startRace checks it against the server before entering.
		if (_Data.PartnerCode != null && _Data.PartnerCode.Trim().Length > 0)
		{
			m_inputfieldPartner.text = _Data.PartnerCode.Trim().ToLower();
			m_inputfieldPartner.interactable = false;
			m_btnCheckCodePartner.IsEnabled = false;
			partnerCodeValidated = true;
		}
		else
		{
			partnerCodeValidated = false;
			m_inputfieldPartner.text = null;
			m_inputfieldPartner.interactable = true;
		}
		m_labelRaceTitle.text = _Data.RaceInfos.legName;
		m_raceImageFrame.color = _Data.RaceInfos.color;
		Game instance = Game.Instance;
		Localizator localizator = ((instance != null) ? instance.Localizator : null);
		if (localizator != null)
		{
			// startDate is in milliseconds and the formatter takes seconds, so 5000 becomes 5.
			long unixTimestamp = _Data.RaceInfos.startDate / 1000;
			string value = TimeUtils.TimeStampToDateTimeString(unixTimestamp, "d");
			string value2 = TimeUtils.TimeStampToDateTimeString(unixTimestamp, "t");
			m_labelDescMain.text = string.Format(localizator.GetLoc("vro.app.information.descMain", "Start on {0} at {1}"), value, value2);
			// A rank of zero or below is shown as "-".
			m_labelVSRRank.text = ((_Data.RaceInfos.vsrRank > 0) ? _Data.RaceInfos.vsrRank.ToString() : "-");
			m_labelCaptionPartner.text = localizator.GetLoc("vro.app.information.captionPartner", "If you have a partner code, please enter it here");
			m_freeCreditDisplay.Amount = _Data.RaceInfos.freeCredits;
			m_labelNbRegistered.text = ((_Data.RaceInfos.nbRegistered > 0) ? string.Format(localizator.GetLoc("vro.app.information.nbRegistered", "Already {0} skippers!"), VRStringUtils.FormatInt(_Data.RaceInfos.nbTotalSkippers)) : string.Empty);
			m_labelDescCredits.text = string.Format(localizator.GetLoc("vro.app.information.descCredits", "To start in the best possible conditions,\n<b><color=#0096ffff>we offer you {0} credits</color></b>."), VRStringUtils.FloatToString(_Data.RaceInfos.freeCredits));
			m_labelCaptionCredits.text = localizator.GetLoc("vro.app.information.captionCredits", "(Only available to prepare your boat in this race)");
			m_labelBtnStart.text = localizator.GetLoc("vro.app.information.btnStart", "Prepare my boat");
			m_labelDescCreditsCaption.text = localizator.GetLoc("vro.app.information.descCreditsCaption", "Use them wisely to prepare your boat!");
			m_labelTitle.text = localizator.GetLoc("vro.app.information.captionMain", " < color=#0096FFFF><size=48>READY</size></color>\nTO GO AT SEA?");
			m_labelInputPlaceholderPartner.text = localizator.GetLoc("vro.app.information.partnerCodeInputPlaceholder", "Partner code (optional)");
		}
		// The image loads asynchronously. The callback checks IsShown so a late texture is not
		// applied after the popup is hidden. A null texture clears the sprite.
		StartCoroutine(ImageUtils.LoadImage(_Data.RaceInfos.RaceImageUrl, delegate(Texture2D texture)
		{
			if (base.IsShown)
			{
				if (texture != null)
				{
					ImageUtils.SetTextureToImage(texture, m_raceImage);
				}
				else
				{
					m_raceImage.sprite = null;
				}
			}
		}));
		// The 3D credit display is switched on while the popup is set up; Hide switches it off
		// again.
		if (Singleton<Credit3DDisplay>.Instance)
		{
			Singleton<Credit3DDisplay>.Instance.IsEnabled = true;
		}
		yield return null;
	}

	protected override void _Reset()
	{
		base._Reset();
		m_labelTitle.text = null;
		m_labelDescMain.text = null;
		m_labelCaptionPartner.text = null;
		m_labelDescCredits.text = null;
		m_labelCaptionCredits.text = null;
		m_labelBtnStart.text = null;
		m_freeCreditDisplay.Amount = 0L;
		// Removes the listeners added in _Setup; without this, each reopening would add another
		// start handler and another value-changed listener.
		m_btnStart.RemoveClickListener(_OnBtnStartClick);
		m_inputfieldPartner.onValueChanged.RemoveAllListeners();
		m_inputfieldPartner.text = null;
		m_labelInputPlaceholderPartner.text = null;
		m_labelDescCreditsCaption.text = null;
		m_labelTitle.text = null;
		m_labelVSRRank.text = null;
		m_raceImage.sprite = null;
		m_raceImageFrame.color = Color.white;
	}

	public override void Hide(bool shouldForce)
	{
		base.Hide(shouldForce);
		Credit3DDisplay credit3DDisplay = Singleton<Credit3DDisplay>.Instance;
		if (credit3DDisplay)
		{
			credit3DDisplay.IsEnabled = false;
		}
	}

	public void OnValidatePartnerCode()
	{
		// Unregistered players cannot use codes: the field is cleared and the guest branding popup
		// opens instead. Registered players send the trimmed, lower-cased code for the current
		// race's raceId, with OnResponsePartnerCode passed for all three callbacks.
		if (!string.IsNullOrEmpty(m_inputfieldPartner.text))
		{
			if (!GameSparksManager.IsPlayerRegistered)
			{
				m_inputfieldPartner.text = string.Empty;
				LobbyPopupManager lobbyPopupManager = Singleton<LobbyPopupManager>.Instance;
				if (lobbyPopupManager)
				{
					lobbyPopupManager.OpenPopupByTag("PopupGuestBranding");
				}
			}
			else
			{
				Game.Instance.GameSparksManager.CheckPartnerCode(OnResponsePartnerCode, _State.RaceInfos.raceId, m_inputfieldPartner.text.Trim().ToLower(), OnResponsePartnerCode, OnResponsePartnerCode);
			}
		}
	}

	private void OnResponsePartnerCode(Services.GameSparks.ResponseCheckPartnerCode response)
	{
		// On failure, input and the check button are re-enabled. An error message appears only
		// when a response exists and the error is not an RC error. Setting partnerCodeResponse to
		// 2 releases startRace's wait with partnerCodeValidated false, so the race is not entered.
		if (response == null || response.HasGSErrors || response.HasRCError)
		{
			Debug.LogError("Error while recieving ResponseCheckPartnerCode");
			partnerCodeValidated = false;
			m_inputfieldPartner.interactable = true;
			m_btnCheckCodePartner.IsEnabled = true;
			if (response != null && !response.HasRCError)
			{
				if (Singleton<ErrorLogDisplayer>.Instance)
				{
					Singleton<ErrorLogDisplayer>.Instance.Show(response.ErrorMessageClean);
				}
				else
				{
					Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", null, response.ErrorMessageClean, _error: true));
				}
			}
			partnerCodeResponse = 2;
		}
		else
		{
			// On success, the response is shown in PopupPartnerCode. The credits are stored here
			// but only added to the display by OnPopupPartnerCodeClose. Setting
			// partnerCodeResponse to 1 releases startRace.
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupPartnerCode", response);
			if (response.partnerCredits.HasValue)
			{
				partnerCredits = (long)response.partnerCredits.Value;
			}
			m_inputfieldPartner.interactable = false;
			m_btnCheckCodePartner.IsEnabled = false;
			partnerCodeValidated = true;
			m_btnStart.IsEnabled = true;
			partnerCodeResponse = 1;
		}
	}

	public void OnPopupPartnerCodeClose()
	{
		// Each call adds the stored amount again, because partnerCredits is not cleared here.
		m_freeCreditDisplay.Amount += partnerCredits;
	}

	private void _OnBtnStartClick()
	{
		StartCoroutine(startRace());
	}

	private System.Collections.IEnumerator startRace()
	{
		// Only a code that came with the data and is still in the field is checked here. The
		// response is reset to 0, and the coroutine waits until the handler sets it to 1 or 2.
		if (_Data.PartnerCode != null && _Data.PartnerCode.Trim().Length > 0 && !string.IsNullOrEmpty(m_inputfieldPartner.text))
		{
			partnerCodeResponse = 0;
			Game.Instance.GameSparksManager.CheckPartnerCode(OnResponsePartnerCode, _State.RaceInfos.raceId, m_inputfieldPartner.text.Trim().ToLower(), OnResponsePartnerCode, OnResponsePartnerCode);
			yield return new WaitUntil(() => partnerCodeResponse > 0);
			if (!partnerCodeValidated)
			{
				yield break;
			}
		}
		if (_State != null)
		{
			// The code is passed only when it is validated and non-empty, otherwise null. The
			// popup then closes without calling Exit on the state.
			_State.EnterLeg((partnerCodeValidated && !string.IsNullOrEmpty(m_inputfieldPartner.text)) ? m_inputfieldPartner.text.Trim().ToLower() : null);
			_DoClose(shouldExitState: false);
		}
		yield return null;
	}

	private void _DoClose(bool shouldExitState = true)
	{
		// Exit runs only when requested and a StateEnterRace is current; base.Close always runs.
		if (shouldExitState && _State != null)
		{
			_State.Exit();
		}
		base.Close();
	}
}
