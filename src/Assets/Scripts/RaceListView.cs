/*
 * Builds one launcher button per race leg from the race list manager and keeps them in sync on
 * each list refresh. Launching a race sets isLaunching, which freezes refreshes until the object
 * is enabled again. It also disables all launcher buttons, with EnableRaceButtons scheduled
 * through Invoke to turn them back on after buttonBlockingDelay seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;
using System.Collections.Generic;

public class RaceListView : MonoBehaviour
{
	[SerializeField] private ScrollRect			m_scrollRect;
	[SerializeField] private GameObject			m_leftArrow;
	[SerializeField] private GameObject			m_rightArrow;

	public	GameObject	raceLauncherPrefab;

	private GameObject[] m_raceButtons;

	private const float		buttonBlockingDelay = 5.0f; // in seconds

	private bool			isLaunching = false;

	void Start()
	{
		if (Game.Instance != null && Game.Instance.RaceListManager != null)
		{
			Game.Instance.RaceListManager.OnRacesListRefresh += this._Refresh;

			this._Refresh();
		}

		if(m_scrollRect != null)
		{
			this.m_scrollRect.horizontalNormalizedPosition = 0;
		}
	}


    void OnEnable()
    {
		// Clears the launch lock so refreshes resume once the view is shown again.
		isLaunching = false;
    }

	public void OnDestroy()
	{
		if (Game.Instance != null)
		{
			Game.Instance.RaceListManager.OnRacesListRefresh -= this._Refresh;
		}

		// Cancels any pending EnableRaceButtons call scheduled by ToggleRaceButtons.
		this.CancelInvoke();
	}

	public void LangSettingRefresh()
	{
		this._Refresh();
	}

	public void TryLaunchRace(RaceLegInfos raceInfos)
	{
		isLaunching = true;
		ToggleRaceButtons(false);

		if(Game.Instance != null)
		{
			StateInLobby.OnRaceLaunched(raceInfos);
		}
	}

	/// <summary>
	/// Existing buttons are reused when the leg count is unchanged; if it changed, every old button
	/// is destroyed and the array rebuilt, so going from 3 legs to 4 recreates all four buttons.
	/// </summary>
	private void _Refresh(bool success = true)
	{
		if (isLaunching)
		{
			return;
		}
		
		int count = 0;
		List<RaceLegInfos> legs = Game.Instance.RaceListManager.Legs;
		// The scroll arrows only appear with more than two legs.
		this.m_leftArrow.SetActive(legs.Count > 2);
		this.m_rightArrow.SetActive(legs.Count > 2);

		if (this.m_raceButtons == null)
		{
			this.m_raceButtons = new GameObject[legs.Count];
		}

		if (legs.Count != this.m_raceButtons.Length)
		{
			count = -1;
			while(++count < this.m_raceButtons.Length)
			{
				Destroy(this.m_raceButtons[count]);
			}

			this.m_raceButtons = new GameObject[legs.Count];
		}

		count = 0;

		for(; count < this.m_raceButtons.Length && count < legs.Count; ++count)
		{
			if (this.m_raceButtons[count] == null)
			{
				this.m_raceButtons[count] = Instantiate(this.raceLauncherPrefab, this.transform);
			}

			this.m_raceButtons[count].GetComponent<RaceLauncherButton>().RefreshRace(legs[count], this._OnRaceLaunched);
		}
	}

	private void _OnRaceLaunched(RaceLegInfos raceInfos)
	{
		this.TryLaunchRace(raceInfos);
	}
	private void EnableRaceButtons()
	{
		ToggleRaceButtons(true);
	}

	private void ToggleRaceButtons(bool enabled)
	{
		RaceLauncherButton[] buttons = GetComponentsInChildren<RaceLauncherButton>();

		foreach(RaceLauncherButton button in buttons)
		{
			button.ButtonEnabled = enabled;
		}

		Invoke("EnableRaceButtons", buttonBlockingDelay);
	}
}
