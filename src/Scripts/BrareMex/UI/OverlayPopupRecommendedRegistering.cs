/*
 * Prompts guest players to register or sign in. EngageProcess finds this popup by tag and builds
 * ReconnectionManager.Data that says where to return after sign-in, based on the current FSM
 * state. _Setup stores that data, and the sign-in and sign-up buttons push it to
 * ReconnectionManager before closing. Separately, each entry into StateInLobby schedules a check
 * five seconds later. That check opens the popup for long-standing guests, spaced by timestamps
 * kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupRecommendedRegistering : OverlayPopupBase
{
	private ReconnectionManager.Data m_tempReconnectionData;

	/// <summary>
	/// Returns false only when the popup, Game, FSM or current state is missing; otherwise it opens
	/// the popup and returns true. PurchaseIsRaceRelated is true only for a purchase of type
	/// Fullpack.
	/// </summary>
	public static bool EngageProcess(string purchaseId = null, PurchaseProductType purchaseProductType = PurchaseProductType.Unknown)
	{
		LobbyPopupManager lobbyPopupManager = Singleton<LobbyPopupManager>.Instance;
		OverlayPopupRecommendedRegistering popup = (lobbyPopupManager != null) ? (lobbyPopupManager.FindPopupByTag("PopupInfoGuest") as OverlayPopupRecommendedRegistering) : null;
		if (popup != null && Game.Instance != null && Game.Instance.FSM != null && Game.Instance.FSM.CurrState != null)
		{
			if (Game.Instance.FSM.CurrState is StateInGame)
			{
				EnterRaceData enterRaceData = (Game.Instance.FSM.CurrState as StateInGame).EnterRaceData;
				// Clears CurrentBoatState on the state's own EnterRaceData object, which then
				// becomes the target argument.
				enterRaceData.CurrentBoatState = null;
				ReconnectionManager.Data reconnectionData = new ReconnectionManager.Data
				{
					PurchaseId = purchaseId,
					PurchaseRaceId = enterRaceData.RaceId,
					PurchaseLegNum = enterRaceData.LegNum,
					PurchaseIsRaceRelated = (purchaseId != null && purchaseProductType == PurchaseProductType.Fullpack),
					PurchaseTargetState = ((purchaseId != null) ? "StateInGame" : null),
					TargetState = "StateEnterRace",
					TargetStateArg = enterRaceData
				};
				popup.Open(reconnectionData);
			}
			else if (Game.Instance.FSM.CurrState is StateInViewer stateInViewer && stateInViewer.racePrep)
			{
				EnterRaceData enterRaceData2 = (Game.Instance.FSM.CurrState as StateInViewer).EnterRaceData;
				enterRaceData2.CurrentBoatState = null;
				ReconnectionManager.Data reconnectionData2 = new ReconnectionManager.Data
				{
					PurchaseId = purchaseId,
					PurchaseRaceId = enterRaceData2.RaceId,
					PurchaseLegNum = enterRaceData2.LegNum,
					PurchaseIsRaceRelated = (purchaseId != null && purchaseProductType == PurchaseProductType.Fullpack),
					PurchaseTargetState = ((purchaseId != null) ? "StateInViewer" : null),
					TargetState = "StateEnterRace",
					TargetStateArg = enterRaceData2
				};
				popup.Open(reconnectionData2);
			}
			else if (Game.Instance.FSM.CurrState is StateInLobby)
			{
				ReconnectionManager.Data reconnectionData3 = new ReconnectionManager.Data
				{
					PurchaseId = purchaseId,
					PurchaseRaceId = 0,
					PurchaseLegNum = 0,
					PurchaseIsRaceRelated = (purchaseId != null && purchaseProductType == PurchaseProductType.Fullpack),
					PurchaseTargetState = "StateInLobby",
					TargetState = "StateInLobby",
					TargetStateArg = null
				};
				popup.Open(reconnectionData3);
			}
			else
			{
				popup.Open(null);
			}
			return true;
		}
		return false;
	}

	protected override void Start()
	{
		base.Start();
		// _Init waits for Game and FSM to exist before subscribing to state changes.
		this.StopAndStartCoroutine("_Init");
	}

	public void OnButtonSignInClick()
	{
		if (Singleton<EnterRaceScreen>.Instance && Singleton<EnterRaceScreen>.Instance.IsShown)
		{
			Singleton<EnterRaceScreen>.Instance.Hide();
		}
		if (Singleton<ReconnectionManager>.Instance)
		{
			// On sign-in without a new mail, data for a purchase that is not race-related is
			// redirected to the lobby, with the race id and leg cleared. Race-related data is
			// dropped, so Push receives null. Sign-up pushes the data unchanged.
			if (m_tempReconnectionData != null && string.IsNullOrEmpty(GameSparksManager.NewMail))
			{
				if (!m_tempReconnectionData.PurchaseIsRaceRelated)
				{
					m_tempReconnectionData.TargetState = "StateInLobby";
					m_tempReconnectionData.TargetStateArg = null;
					m_tempReconnectionData.PurchaseLegNum = 0;
					m_tempReconnectionData.PurchaseRaceId = 0;
				}
				else
				{
					m_tempReconnectionData = null;
				}
			}
			Singleton<ReconnectionManager>.Instance.Push(m_tempReconnectionData);
		}
		Close();
	}

	public void OnButtonSignUpClick()
	{
		if (Singleton<EnterRaceScreen>.Instance && Singleton<EnterRaceScreen>.Instance.IsShown)
		{
			Singleton<EnterRaceScreen>.Instance.Hide();
		}
		if (Singleton<ReconnectionManager>.Instance)
		{
			Singleton<ReconnectionManager>.Instance.Push(m_tempReconnectionData);
		}
		Close();
	}

	public override void Close()
	{
		// Drops the stored reconnection data, so a closed popup keeps none.
		m_tempReconnectionData = null;
		base.Close();
	}

	private System.Collections.IEnumerator _Init()
	{
		yield return new WaitUntil(() => Game.Instance != null && Game.Instance.FSM != null);
		Game.Instance.FSM.SignalOnStateChanged += _OnStateChanged;
	}

	protected override System.Collections.IEnumerator _Setup(object data = null)
	{
		m_tempReconnectionData = data as ReconnectionManager.Data;
		yield return base._Setup(data);
	}

	private void _OnStateChanged(State pevState, State nextState)
	{
		if (nextState != null && nextState.Name == "StateInLobby")
		{
			// Each lobby entry schedules its own delayed check.
			Invoke("_OpenPopupIfLongGuest", 5f);
		}
	}

	private void _OpenPopupIfLongGuest()
	{
		// The first check only records the current server time as the next-ask time, so the popup
		// never opens on that run.
		if (!PlayerPrefs.HasKey("NextRegisterAsk"))
		{
			PlayerPrefs.SetString("NextRegisterAsk", TimeUtils.UnixTimeStampNowServer.ToString());
			return;
		}
		string @string = PlayerPrefs.GetString("NextRegisterAsk");
		long result = 0L;
		// If parsing fails, result stays 0, so the time condition always passes.
		long.TryParse(@string, out result);
		// Opens the popup only for guests registered more than ten days ago, with registered
		// converted from milliseconds, and only once the stored next-ask time has passed. The ask
		// counter then grows: the next ask is one day away until the count exceeds 7, then seven
		// days away.
		if ((bool)Game.Instance && Game.Instance.PlayerDetails != null && Game.Instance.PlayerDetails.IsGuest && TimeUtils.UnixTimeStampNowServer - TimeUtils.DaysToSeconds(10L) > Game.Instance.PlayerDetails.registered / 1000 && TimeUtils.UnixTimeStampNowServer > result)
		{
			PlayerPrefs.SetInt("numberOfRegisterAsk", PlayerPrefs.GetInt("numberOfRegisterAsk", 0) + 1);
			PlayerPrefs.SetString("NextRegisterAsk", (TimeUtils.UnixTimeStampNowServer + TimeUtils.DaysToSeconds((PlayerPrefs.GetInt("numberOfRegisterAsk") > 7) ? 7 : 1)).ToString());
			PlayerPrefs.Save();
			Open();
		}
		Debug.LogFormat("Register ask timestamp : {0}".ColorTo("7a92ffff"), result);
	}
}
