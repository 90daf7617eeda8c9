/*
 * Loading state that prepares a race before the in-game state starts. Begin takes a RaceLegInfos,
 * an EnterRaceData or a ResponseEndLegPrep. A RaceLegInfos only swaps the leg on the race data
 * already held and hands off at once. The other two fade the scene in and run _Load, which adds
 * the local player, optionally preloads its boat prefab, then fetches the boat polar with _OnDone
 * as callback. The racePrep flag set in Begin decides what _OnDone passes on.
 */
using UnityEngine;
using Loading;
using Controllers;

public class StateInGameLoading : State
{
    EnterRaceData m_enterRaceData;
    public StateInGameLoading():base("StateInGameLoading") { }

	bool racePrep = false;

    public override RaceLegInfos RaceInfos
    {
        get { return m_enterRaceData != null ? m_enterRaceData.RaceInfos : null; }
        // Needs m_enterRaceData to be set already, since it is written through without a null
        // check.
        set { m_enterRaceData.RaceInfos = value; }
    }

    public EnterRaceData EnterRaceData
    {
        get { return m_enterRaceData; }
        set { m_enterRaceData = value; }
    }

	/// <summary>
	/// arg can be either RaceLegInfos or EnterRaceData
	/// </summary>
	/// <param name="arg">Argument.</param>
    public override void Begin(object arg = null)
    {
		// Cleared on every entry so an earlier end-leg-prep entry does not leak into a plain load.
		racePrep = false;
        if (arg != null && arg.GetType() == typeof(RaceLegInfos))
        {
            RaceLegInfos infos = (RaceLegInfos)arg;
            Debug.Log("setting race leg " + infos.legName);
            // Relies on EnterRaceData kept from an earlier entry; this branch skips the fade and
            // _Load entirely.
            m_enterRaceData.RaceInfos = infos;
            _OnDone();
            return;
        }
		/// CAUTION : EnterRaceData can also arrive from EndLegPrep
		if (arg != null && arg.GetType() == typeof(EnterRaceData))
		{
			m_enterRaceData = (EnterRaceData)arg;
			Debug.Log("loading race " + m_enterRaceData.RaceInfos.legName);
		} else if (arg != null && arg.GetType () == typeof(Services.GameSparks.ResponseEndLegPrep)) {
			// gets the data from the ResponseEndLegPrep
			Services.GameSparks.ResponseEndLegPrep rep = (Services.GameSparks.ResponseEndLegPrep)arg;
			// Kept so _OnDone can forward the whole response instead of just its race data.
			m_endLegPrep = rep;
			m_enterRaceData = rep.raceData;
			racePrep = true;
		} 
        Debug.Log("Loading started");
        Game.Instance.SceneController.FadeIn();
        _Load();
    }

    Services.GameSparks.ResponseEndLegPrep m_endLegPrep;

    public override void End()
    {
        Debug.Log("Loading ended");
    }

    public override void Update()
    {
    }

    void _Load()
    {
        DataPlayerDetails details = Game.Instance.PlayerDetails;
        PlayerBase player = Game.Instance.PlayersManager.Add(m_enterRaceData.CurrentBoatState.boatState, PlayerType.Me, null, details != null ? details.DisplayName : null);
        // A null player aborts loading and sends the machine to the lobby fallback.
        if (player == null)
        {
            Debug.LogError("[StateInGameLoading][_Load] Error adding main player".ColorTo(ColorType.Error));
            FSM.ChangeState(FallbackState());
            return;
        }

        string boatAssetBundle = Game.Instance.PlayersManager.Me.BoatInfos.assetBundle;
        string boatGo = Game.Instance.PlayersManager.Me.BoatInfos.BundleGameObjectName;
        if (!string.IsNullOrEmpty(boatAssetBundle) && !string.IsNullOrEmpty(boatGo))
        {
            Game.Instance.BundleManager.LoadGameObject(boatAssetBundle, boatGo, delegate(GameObject boatPrefab)
                {
                    // A missing prefab is only logged; loading still goes on to the polar fetch
                    // below.
                    if (boatPrefab == null)
                    {
                        Debug.LogErrorFormat("Preloading Boat prefab failed for {0}/{1}", new object[] { boatAssetBundle, boatGo });
                    }
                    Game.Instance.VPPDataManager.GetBoatPolar(_OnDone, Game.Instance.PlayersManager.Me.BoatInfos.polar_id);
                });
        }
        else
        {
            Game.Instance.VPPDataManager.GetBoatPolar(_OnDone, Game.Instance.PlayersManager.Me.BoatInfos.polar_id);
        }
    }

    public override string FallbackState()
    {
        return "StateInLobby";
    }

    void _OnDone()
    {
        Debug.LogFormat("To state IG: {0}".ColorTo(ColorType.Loaded), m_enterRaceData);
		// Forwards the end-leg-prep response when Begin received one, otherwise the race data.
		Game.Instance.FSM.ChangeState("StateInGame", racePrep ? (object)m_endLegPrep : (object)m_enterRaceData);
    }
}
