/*
 * Fetches the race leg list from GameSparks and keeps it in Legs. It refreshes when user details
 * load, on request, and every 120 seconds while the game is in the lobby state. Results go to
 * OnRacesListRefresh listeners, and failures retry up to m_maxNumAttempts times before falling
 * back to the disconnected screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Services.GameSparks;

public class RaceListManager : MonoBehaviour
{
	public Action<bool> OnRacesListRefresh;

    private const float RefreshDelayInSeconds = 120;

    [SerializeField]
    private int m_maxNumAttempts = 3;
    private int m_numAttempts = 0;

    public bool IsRefreshing { get; private set; }
    public bool maintenanceMode = false;
    public List<RaceLegInfos> Legs = new List<RaceLegInfos>();

    void Awake()
    {
        IsRefreshing = false;
        GameSparksManager.OnUserDetailsLoaded += OnUserDetailsLoaded;
    }

    void OnEnable()
    {
        m_numAttempts = 0;
    }

    private void OnUserDetailsLoaded(DataPlayerDetails playerDetails)
    {
        m_numAttempts = 0;
        Refresh();
    }

    public void Refresh(Action<bool> callback = null, int attemptNum = 0, bool shouldForce = false)
    {
        m_numAttempts = attemptNum;

        if (callback != null)
        {
            // Removing before adding keeps a single subscription even when the same callback is
            // passed on every call.
            OnRacesListRefresh -= callback;
            OnRacesListRefresh += callback;
        }

        Game game = Game.Instance;
        GameSparksManager GSM = game != null ? game.GameSparksManager : null;
        if (GSM == null)
        {
			Legs.Clear();
            _OnDone(false);
            return;
        }

        // A refresh already in flight absorbs this call unless shouldForce is set.
        if (!shouldForce && IsRefreshing)
            return;
        
        IsRefreshing = true;

        Legs.Clear();

        GSM.GetLegsList(_OnLegsList);
    }
    
    void AutoRefresh()
    {
        // Outside the lobby nothing reschedules the timer, so the timed cycle stops until Refresh
        // runs again.
        if (!(Game.Instance.FSM.CurrState is StateInLobby))
        {
            return;
        }

        Debug.Log("AutoRefresh Leg list");
        Refresh();
    }

    void _OnLegsList( ResponseGetLegsList response )
    {
        Game game = Game.Instance;
        PlayerManager pg = game != null ? game.PlayerManager : null;
        // The player manager receives the response first, even when it is null.
        if (pg != null)
            pg.OnLegListReceived(response);

        if (response == null) {
			Legs.Clear();
            _OnDone(false);
            return;
        }

        maintenanceMode = response.maintenance;
        List<RaceLegInfos> serverLegs = response.LegInfos;
        if (serverLegs == null)
            serverLegs = new List<RaceLegInfos>();
        
        Legs = serverLegs;

        _OnDone(true);
    }

    private void _OnDone(bool success = true)
    {
        // Clearing any pending timer keeps only one AutoRefresh scheduled.
        CancelInvoke("AutoRefresh");

		IsRefreshing = false;
		if (!success)
		{
			Debug.LogError("Error getting the leg list");

			if (!Singleton<DisconnectedScreen>.Instance.IsShown)
			{
				// With the default maximum of 3, failures retry as attempts 1, 2 and 3. When
				// attempt 3 fails, the counter resets and the screen is forced only if the network
				// check fails. Listeners are not called and no AutoRefresh is scheduled on this
				// path.
				if (m_numAttempts >= m_maxNumAttempts)
				{
					m_numAttempts = 0;
					if (!Singleton<DisconnectedScreen>.Instance.CheckNetwork())
					{
						Singleton<DisconnectedScreen>.Instance.ForceShowScreen();
					}
					return;
				}

				Refresh(null, ++m_numAttempts);
				return;
			}

			if (OnRacesListRefresh != null)
				OnRacesListRefresh(false);
			return;
		}

		if (OnRacesListRefresh != null)
			OnRacesListRefresh(success);

        if (success)
        {
            Resources.UnloadUnusedAssets();
        }

        //keep always running in the background
        Invoke("AutoRefresh", RefreshDelayInSeconds);
    }

    /// <summary>
    /// Linear scan that returns the first leg matching both race id and leg number, or null if none
    /// does.
    /// </summary>
    public RaceLegInfos GetLegInfos(int raceId, int legNum = 1)
    {
        if (Legs != null)
        {
            foreach (RaceLegInfos rInfos in Legs)
            {
                if (raceId == rInfos.raceId && legNum == rInfos.legNum)
                    return rInfos;
            }
        }

        return null;
    }

    void OnDisable()
    {
        m_numAttempts = 0;
    }
}
