/*
 * Shows a time of day as zero-padded HH:mm that can be set either as Unix seconds or as a
 * DateTime, with both values kept in sync and the label redrawn on each set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class ButtonSelectableOption : MonoBehaviour
{
	private long m_currentTimestamp;
	private DateTime m_currentDateTime;

	/*/// <summary>
	/// Data.
	/// </summary>*/
	public Text Label;

	public long Timestamp
	{
		get{ return m_currentTimestamp; }
		set
		{
			m_currentTimestamp = value;
			// Unix time is converted to local time so the label follows the device's clock.
			m_currentDateTime = TimeUtils.UnixTimeToDateTime(value).ToLocalTime();
			_UpdateLabel();
		}
	}
	public DateTime DateTime
	{
		get { return m_currentDateTime; }
		set
		{
			m_currentDateTime = value;
			m_currentTimestamp = TimeUtils.DateTimeToTimeUnixS(value);
			_UpdateLabel();
		}
	}

	/*/// <summary>
	/// Label update.
	/// </summary>*/
	private void _UpdateLabel()
	{
		// Single digits are padded, e.g. 9:05 becomes 09:05.
		string hString = m_currentDateTime.Hour.ToString();
		string minString = m_currentDateTime.Minute.ToString();

		if (hString.Length < 2)
		{
			hString = $"0{hString}";
		}
		if (minString.Length < 2)
		{
			minString = $"0{minString}";
		}
		Label.text = $"{hString}:{minString}";
	}
}
