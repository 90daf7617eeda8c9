/*
 * Shows the true wind angle, wind speed and boat speed in km/h or knots, following the player's
 * preferences. Values come from the heading control manager and the local player, and shared
 * managers are reached through Game.Instance with null checks. Start draws everything once and
 * then subscribes. Heading updates redraw all three readouts, while sail updates redraw only the
 * boat speed. OnDestroy unsubscribes from whichever managers still exist.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;


public class NavigationInfosManager : Singleton<NavigationInfosManager>
{
	// Interface.
	[Header("TWA")]
	[SerializeField]
	Text m_labelTWA;
	[SerializeField]
	Text m_labelTwaSide;
	[SerializeField]
	Transform m_iconTwaTransform;

	[Header("Wind Speed")]
	[SerializeField]
	Text m_labelWindSpeedValue;
	[SerializeField]
	Text m_labelWindSpeedMetric;

	[Header("Boat Speed")]
	[SerializeField]
	Text m_labelBoatpeedValue;
	[SerializeField]
	Text m_labelBoatSpeedMetric;

	string m_metricKmh;
	string m_metricKnots;

	/*/// <summary>
	/// Interface to quick access common manager.
	/// </summary>*/
	private PlayerMe _Me
	{
		// Returns null if either the game or its players manager is missing, so callers need to
		// check only this result.
		get
		{
			Game game = Game.Instance;
			PlayersManager playersManager = game != null ? game.PlayersManager : null;
			return playersManager != null ? playersManager.Me : null;
		}
	}
	private IWindManager _WindManager
	{
		get
		{
			Game game = Game.Instance;
			return game != null ? game.WindsManager : null;
		}
	}
	private VPPDataManager _VPPDataManager
	{
		get
		{
			Game game = Game.Instance;
			return game != null ? game.VPPDataManager : null;
		}
	}
	private Localizator _Localizator
	{
		get
		{
			Game game = Game.Instance;
			return game != null ? game.Localizator : null;
		}
	}

	/*/// Init.*/
	void Start()
	{
		HeadingControlManager headingControlManager = HeadingControlManager.Instance;
		SailControlManager sailControlManager = SailControlManager.Instance;
		// Draws once before subscribing so the panel shows values before the first update event.
		RefreshAll();
		headingControlManager.AddUpdateListener(_OnUpdateHeading);
		sailControlManager.AddUpdateListener(_OnUpdateSail);
	}
	void OnDestroy()
	{
		HeadingControlManager headingControlManager = HeadingControlManager.Instance;
		if (headingControlManager != null)
		{
			headingControlManager.RemoveUpdateListener(_OnUpdateHeading);
		}
		SailControlManager sailControlManager = SailControlManager.Instance;
		if (sailControlManager != null)
		{
			sailControlManager.RemoveUpdateListener(_OnUpdateSail);
		}
	}

	/*/// <summary>
	/// Refresh all display.
	/// </summary>*/
	public void RefreshAll()
	{
		HeadingControlManager hdgControlManager = HeadingControlManager.Instance;
		if (hdgControlManager == null)
		{
			return;
		}
		PlayerMe playerMe = _Me;
		if (playerMe == null)
		{
			return;
		}
		// Game.Instance is non-null here because _Me returns null without it.
		PlayerPreferences preferences = Game.Instance.Preferences;
		if (preferences == null)
		{
			return;
		}

		bool isMetric = preferences.IsUsingMetric;

		// Twa.
		float twa = hdgControlManager.Twa;
		_UpdateTwa(twa);

		// Wind.
		_UpdateWindSpeed(isMetric ? hdgControlManager.WindSpeedKmh : hdgControlManager.WindSpeedKnots, isMetric);
		// Boat Speed.
		_UpdateBoatSpeed(playerMe.SpeedKnots, isMetric);
	}

	/*/// <summary>
	/// Events callbacks.
	/// </summary>*/
	void _OnUpdateHeading()
	{
		// The parameterless overloads forward null so both callback shapes share one handler.
		_OnUpdateHeading(null);
	}
	void _OnUpdateHeading(BoatAction boatAction)
	{
		RefreshAll();
	}
	void _OnUpdateSail()
	{
		_OnUpdateSail(null);
	}
	/// <summary>
	/// A sail change only alters boat speed, so wind and TWA are not redrawn.
	/// </summary>
	void _OnUpdateSail(BoatAction boatAction)
	{
		PlayerMe playerMe = _Me;
		if (playerMe == null)
		{
			return;
		}
		PlayerPreferences preferences = Game.Instance.Preferences;
		if (preferences == null)
		{
			return;
		}
		_UpdateBoatSpeed(playerMe.SpeedKnots, preferences.IsUsingMetric);
	}

	/*/// <summary>
	/// Refreshes a given info.
	/// </summary>*/
	void _UpdateTwa(float twa)
	{
		// A negative TWA means the wind is on the port side, and the icon is mirrored with a -1 x
		// scale; e.g. -45 shows the port label and a flipped icon.
		bool isPort = (twa < 0);
		m_labelTWA.text = $"{VRStringUtils.FloatToString(twa, 0, 1, false, false, true)}°";
		m_labelTwaSide.text = isPort ? Game.Instance.Localizator.GetLoc("raltelix.app.general.BabordAbbrev", "Port.") : Game.Instance.Localizator.GetLoc("raltelix.app.general.TribordAbbrev", "Strb.");
		m_iconTwaTransform.localScale = new Vector3((isPort ? -1 : 1), 1f, 1f);
	}

	void _UpdateWindSpeed(float windSpeed, bool isMetric)
	{
		Localizator localizator = _Localizator;
		if (isMetric)
		{
			// The value already arrives in the chosen unit; only the unit label differs between
			// the branches.
			m_labelWindSpeedValue.text = $"{VRStringUtils.FloatToString(windSpeed, 1, 1, false, false, false)}";
			m_labelWindSpeedMetric.text = localizator != null ? localizator.GetLoc("raltelix.app.general.Kmh", "Km/h") : "Km/h";
		}
		else
		{
			m_labelWindSpeedValue.text = $"{VRStringUtils.FloatToString(windSpeed, 1, 1, false, false, false)}";
			m_labelWindSpeedMetric.text = localizator != null ? localizator.GetLoc("raltelix.app.general.Nds", "Nds") : "Nds";
		}
	}

	void _UpdateBoatSpeed(float speedKnots, bool isUsingMetric)
	{
		Localizator localizator = _Localizator;
		if (isUsingMetric)
		{
			// A NaN speed is shown as a dash; otherwise knots are multiplied by 1.852 to give
			// km/h.
			m_labelBoatpeedValue.text = float.IsNaN(speedKnots) ? "-" : $"{VRStringUtils.FloatToString(speedKnots * 1.852f, 1, 1, false, false, false)}";
			m_labelBoatSpeedMetric.text = localizator != null ? Game.Instance.Localizator.GetLoc("raltelix.app.general.Kmh", "Km/h") : "Km/h";
		}
		else
		{
			m_labelBoatpeedValue.text = float.IsNaN(speedKnots) ? "-" : $"{VRStringUtils.FloatToString(speedKnots, 1, 1, false, false, false)}";
			m_labelBoatSpeedMetric.text = localizator != null ? localizator.GetLoc("raltelix.app.general.Nds", "Nds") : "Nds";
		}
	}
}
