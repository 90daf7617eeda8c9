/*
 * Models a timed community message and tracks, per signed-in player, when messages were last read.
 * FromJsonDict fills the fields from a parsed JSON dictionary, turning millisecond times into
 * seconds. IsValid checks the display window against the current time. ShouldBeRead compares
 * SendTS with the read time that OnRead stored in PlayerPrefs. Both player-dependent members act
 * only when GameSparks is available and authenticated, has a platform, and has a non-empty user
 * id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CommunityMessage {

	/// <summary>
	/// The {0} slot takes the GameSparks user id, so each account on the device keeps its own
	/// last-read time.
	/// </summary>
	private const string _PlayerPrefKeyFormat_ReadTS = "vri.{0}.communityMessageReadTS";

	public long SendTS;
	public long StartTS;
	public long EndTS;

	public string Message;

	public CommunityMessage() { }

	/// <summary>
	/// Saves the current time as the player's read time, so every message whose SendTS is not later
	/// than this stops counting as unread; with no usable session nothing is stored.
	/// </summary>
	public static void OnRead() {
		if( GameSparks.Core.GS.Available && GameSparks.Core.GS.Authenticated && GameSparks.Core.GS.GSPlatform != null ){
			string currentPlayerId = GameSparks.Core.GS.GSPlatform.UserId;
			if( !string.IsNullOrEmpty(currentPlayerId) ) {
				PlayerPrefs.SetInt(string.Format(_PlayerPrefKeyFormat_ReadTS,currentPlayerId),(int) TimeUtils.UnixTimeStampNow);
				PlayerPrefs.Save();
			}
		}
	}

	public bool IsValid {
		get {
			long now = TimeUtils.UnixTimeStampNow;
			// An EndTS of 0 means the message never expires; otherwise it must not have ended yet,
			// and it must already have started.
			return this.SendTS > 0 && this.StartTS > 0 && this.StartTS <= now && !string.IsNullOrEmpty(this.Message) && ( this.EndTS == 0 || this.EndTS >= now );
		}
	}

	public bool ShouldBeRead {
		get {
			if( !this.IsValid ) {
				return false;
			}
			if( GameSparks.Core.GS.Available && GameSparks.Core.GS.Authenticated && GameSparks.Core.GS.GSPlatform != null ){
				string currentPlayerId = GameSparks.Core.GS.GSPlatform.UserId;
				if( !string.IsNullOrEmpty(currentPlayerId) ) {
					// With no stored read time the default is 0, so any valid message with a
					// positive SendTS counts as unread.
					return this.SendTS > PlayerPrefs.GetInt(string.Format(_PlayerPrefKeyFormat_ReadTS,currentPlayerId),0);
				}
			}
			// Without an authenticated player with an id, no message is reported as unread.
			return false;
		}
	}

	public CommunityMessage FromDefault() {

		this.StartTS = 0;
		this.EndTS = 0;
		this.SendTS = 0;
		this.Message = null;

		return this;
	}

	public CommunityMessage FromJsonDict( Dictionary<string,object> dictRoot ){
		if( dictRoot == null ) {
			return this.FromDefault();
		}

		// Start and end are reset first, so a missing or malformed "date" entry leaves StartTS at
		// 0, and IsValid then rejects the message.
		this.StartTS = 0;
		this.EndTS = 0;
		if( dictRoot.TryGetValue("date",out object tokenValue) ) {
			if( tokenValue is Dictionary<string,object> dateInterval ) {
				if( dateInterval.TryGetValue("start",out tokenValue) && tokenValue != null && long.TryParse(tokenValue.ToString(),out this.StartTS) ) {
					// Incoming values are in milliseconds; for example 5000 becomes 5 seconds, to
					// match TimeUtils.UnixTimeStampNow.
					this.StartTS /= 1000;
				} else {
					this.StartTS = 0;
				}
				if( dateInterval.TryGetValue("end",out tokenValue) && tokenValue != null && long.TryParse(tokenValue.ToString(),out this.EndTS) ) {
					this.EndTS /= 1000;
				} else {
					this.EndTS = 0;
				}
			}
		}
		if( dictRoot.TryGetValue("ts",out tokenValue) && tokenValue != null && long.TryParse(tokenValue.ToString(),out this.SendTS) ) {
			this.SendTS /= 1000;
		} else {
			this.SendTS = 0;
		}
		// Cleared first so a missing or null "text" leaves Message null, which IsValid treats as
		// invalid.
		this.Message = null;
		if( dictRoot.TryGetValue("text",out tokenValue) && tokenValue != null ) {
			this.Message = tokenValue.ToString();
		}

		return this;
	}

}
