/*
 * Holds the leaderboard query state, a status and a partition, and turns it into a
 * LeaderboardFilter. Setup stores the callback, race infos and social popup. Each change through
 * CurrentStatus or CurrentPartition recomputes the partition value, custom title and friends list
 * in _SetFinalFilterData, then fires SignalOnFilterChange. FinalFilter reads that derived state,
 * so it reflects the last setter call; before any setter runs, the value is "0".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Services.GameSparks;

[Serializable]
public class RecordFilter
{
	#region Types
	// Due to the GameSparks not returning records with partition != global when stats comes from finished race :
	// Use CurrentStatus == Status.Current if you want to query when race IS NOT Finished
	// Use CurrentStatus == Status.Final if you want to query when race IS Finished
	public enum Status { Current = 0, Final = 1, VALIDATED = 2 }
	#endregion

	#region Members
	/// <summary>
	/// Called after every status or partition change, with this filter as argument; cleared by
	/// Reset.
	/// </summary>
	[NonSerialized]
	public Action<RecordFilter> SignalOnFilterChange;

	public Status DefaultStatus;
	public LeaderboardPartition DefaultPartition;

	private RaceLegInfos m_raceInfos;
	private OverlayPopupSocial m_popupSocial;
	private Status m_currentStatus;
	private LeaderboardPartition m_currentPartition;
	private string m_currentCustomTitle;

	public List<string> FriendsList = new List<string>();
	
	[NonSerialized]
	private object m_currentValue = "0";
	#endregion

	#region Accessors
	public string CurrentValue
	{
		// A null value reads as "0", so FinalFilter always gets a string value.
		get { return m_currentValue == null ? "0" : m_currentValue.ToString(); }
	}
	public string CurrentCustomTitle { get { return m_currentCustomTitle; } }
	
	public LeaderboardFilter FinalFilter
	{
		// Built fresh on each read from the race id and the current derived state; FriendsList is
		// null here unless the partition is friends.
		get { return new LeaderboardFilter(m_raceInfos.raceId, 0, m_currentPartition, CurrentValue, FriendsList, true); }
	}

	public Status CurrentStatus
	{
		get { return m_currentStatus; }
		// Changing status resets the partition to DefaultPartition before recomputing, so a
		// partition picked under one status never carries over to the other.
		set
		{
			m_currentStatus = value;
			m_currentPartition = DefaultPartition;
			_SetFinalFilterData();
			Debug.LogFormat("[RecordFilter] Setting status to {0}".ColorTo("7a92ffff"), m_currentStatus);
			if (SignalOnFilterChange != null)
				SignalOnFilterChange(this);
		}
	}

	public LeaderboardPartition CurrentPartition
	{
		get { return m_currentPartition; }
		set
		{
			// While the status is Current, any requested partition is replaced by
			// DefaultPartition; for example, picking club before the race is finished leaves the
			// default in place.
			m_currentPartition = ((m_currentStatus == Status.Current) ? DefaultPartition : value);
			_SetFinalFilterData();
			Debug.LogFormat("[RecordFilter] Setting partition to {0}".ColorTo("7a92ffff"), m_currentPartition);
			if (SignalOnFilterChange != null)
				SignalOnFilterChange(this);
		}
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Restores the default status and partition without recomputing, so CurrentValue keeps its
	/// last computed value until a setter runs.
	/// </summary>
	public void Setup(Action<RecordFilter> callback, RaceLegInfos raceInfos, OverlayPopupSocial popupSocial)
	{
		m_currentStatus = DefaultStatus;
		m_currentPartition = DefaultPartition;

		SignalOnFilterChange = callback;
		m_raceInfos = raceInfos;
		m_popupSocial = popupSocial;
	}

	/// <summary>
	/// Returns to defaults and drops the callback and references, so setters after this fire no
	/// notification.
	/// </summary>
	public void Reset()
	{
		m_currentStatus = DefaultStatus;
		m_currentPartition = DefaultPartition;

		SignalOnFilterChange = null;
		m_raceInfos = null;
		m_popupSocial = null;
	}
	#endregion
	
	#region Private Methods
	/// <summary>
	/// Derives the key and title for the current partition. Global needs no key. Country falls back
	/// to PlayerDetails when the personal country is null. Branding_id uses the branding id as
	/// title when its name is empty. Only friends refills FriendsList, taking it from the social
	/// popup.
	/// </summary>
	private void _SetFinalFilterData()
	{
		m_currentValue = "0";
		m_currentCustomTitle = null;
		// The list is cleared on every recompute so a friends list never carries into a
		// non-friends filter.
		if (FriendsList != null)
			FriendsList = null;
		
		if (m_currentPartition == LeaderboardPartition.global)
			return;

		Game game = Game.Instance;
		PlayerManager playerManager = (game != null ? game.PlayerManager : null);
		// Without a player manager the value stays "0" and the title stays null.
		if (playerManager == null)
			return;

		UserInfos infos = playerManager.UserInfos;

		switch (m_currentPartition)
		{
			case LeaderboardPartition.country:
				m_currentValue = infos.personal.country ?? Game.Instance.PlayerDetails.country;
				break;
			case LeaderboardPartition.region:
				m_currentValue = infos.personal.dept.id;
				m_currentCustomTitle = infos.personal.dept.name;
				break;
			case LeaderboardPartition.town:
				m_currentValue = infos.personal.town.id;
				m_currentCustomTitle = infos.personal.town.name;
				break;
			case LeaderboardPartition.club:
				m_currentValue = infos.personal.yachtClub.id;
				m_currentCustomTitle = infos.personal.yachtClub.name;
				break;
			case LeaderboardPartition.branding_id:
				m_currentCustomTitle = (string.IsNullOrEmpty(m_raceInfos.branding.name) ? m_raceInfos.branding.id : m_raceInfos.branding.name);
				m_currentValue = m_raceInfos.branding.id;
				break;

			case LeaderboardPartition.branding_parent:
				m_currentCustomTitle = m_raceInfos.branding.parent;
				m_currentValue = m_raceInfos.branding.parent;
				break;

			case LeaderboardPartition.friends:
				FriendsList = m_popupSocial.FriendsIdsList;
				break;
		}
	}
	#endregion
}
