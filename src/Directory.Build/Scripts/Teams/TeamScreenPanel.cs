using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One panel of the teams screen (search, team, create/modify, hall of fame), shown and cleared by TeamsScreen.
/// </summary>
public abstract class TeamScreenPanel : MonoBehaviour
{
	/// <summary> Team the panel shows or modifies (null when none) </summary>
	public string TeamId { get; protected set; }

	/// <summary> Shows the panel; the callback tells whether it could be shown </summary>
	public virtual IEnumerator Show(Action<bool> callback = null)
	{
		return Show(null, callback);
	}

	/// <summary> Shows the panel for a team (null: the player's own team, or none) </summary>
	public virtual IEnumerator Show(string teamId, Action<bool> callback = null)
	{
		TeamId = teamId;
		gameObject.SetActive(true);
		if (callback != null) callback(true);
		yield break;
	}

	/// <summary> Forgets the data shown </summary>
	public virtual void Clear()
	{
	}

	/// <summary> Puts the panel's controls back to their first state </summary>
	public virtual void Reset()
	{
	}
}
