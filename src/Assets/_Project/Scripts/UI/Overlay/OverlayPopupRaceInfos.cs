/*
 * Fills a race-leg info popup and animates its progress gauge. _Setup casts its data to
 * RaceLegInfosDetails, sets the header title, then starts the gauge from done distance over done
 * plus remaining distance, then fills the content. It yields a frame between these steps. The
 * gauge returns the time its fill animation ends; scaled by m_finishDelayRatio, that time becomes
 * the minimum delay of the finish-side move animation. Update drives the gauge tween each frame
 * until it ends, and _Reset stops it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using I2.Loc;
using System;

public class OverlayPopupRaceInfos : OverlayPopupBase
{
	[SerializeField]
	private HeaderSetup m_setupHeader;
	[SerializeField]
	private ContentSetup m_setupContent;
	/// <summary>
	/// The setups are structs held in fields, so calls mutate them in place; working on a local
	/// copy would lose the gauge's tween state.
	/// </summary>
	[SerializeField]
	private GaugeSetup m_setupGauge;
	/// <summary>
	/// Fraction of the gauge's end time used as the finish animation delay; 0.5 with a gauge ending
	/// at 2 s gives 1 s.
	/// </summary>
	[SerializeField, Range(0f, 1f)]
	private float m_finishDelayRatio;


	//########################################//
	// Monobehaviour Methods
	//########################################//
	private void Update()
	{
		// Does nothing until the gauge's Setup has run or after its tween has ended.
		m_setupGauge.Update();
	}


	//########################################//
	// Private Methods
	//########################################//
	protected override IEnumerator _Setup(object data = null)
	{
		yield return base._Setup(data);

		// Data of any other type makes this cast throw.
		RaceLegInfosDetails raceLegDetails = (RaceLegInfosDetails)data;
		m_setupHeader.Setup(raceLegDetails.RaceTitle);
		yield return null;
		// The gauge clamps the ratio into 0..1 and turns NaN into 0, so a zero total distance
		// still yields a valid delay.
		float finishDelayTimeS = m_setupGauge.Setup(raceLegDetails.DoneDistanceMiles / (raceLegDetails.RemaingDistanceMiles + raceLegDetails.DoneDistanceMiles)) * m_finishDelayRatio;
		yield return null;
		// Content setup finishes only after both flag image loads have completed.
		yield return m_setupContent.Setup(raceLegDetails, finishDelayTimeS);
	}

	protected override void _Reset()
	{
		base._Reset();
		// Clearing the gauge keeps Update from driving a leftover tween after the popup resets.
		m_setupGauge.Reset();
	}



	[Serializable]
	private struct HeaderSetup
	{
		[SerializeField]
		private int m_numMaxCharsTitle;
		[SerializeField]
		private Text m_labelTitle;



		public void Setup(string title)
		{
			_SetupTitle(title);
		}

		//########################################//
		// Private Methods
		//########################################//
		private void _SetupTitle(string title)
		{
			// Titles over the limit are cut so the result, "..." included, has exactly the limit's
			// length: with 10, a 15-char title becomes its first 7 chars plus "...". A limit of 0
			// or less disables cutting; a limit under 3 leaves just "...".
			if (title != null && m_numMaxCharsTitle > 0 && title.Length > m_numMaxCharsTitle)
			{
				title = String.Format("{0}{1}", title.Substring(0, Mathf.Max(0, m_numMaxCharsTitle - "...".Length)), "...");
			}

			m_labelTitle.text = title;
		}
	}// HeaderSetup


	[Serializable]
	public struct ContentSetup
	{
		[SerializeField]
		private LocalSetup m_setupStart;
		[SerializeField]
		private LocalSetup m_setupFinish;
		[SerializeField]
		private EstimationSetup m_setupEstimation;
		[SerializeField]
		private Text m_labelNumSkippers;

		[SerializeField]
		private MoveUIElementTo m_animFinish;
		[SerializeField]
		private MoveUIElementTo m_animStart;
		

		//########################################//
		// Public Methods
		//########################################//
		public IEnumerator Setup(RaceLegInfosDetails raceLegDetails, float finishDelayTimeS, bool shouldUpdateFinishDelay = true)
		{
			// Start
			RaceLegInfosDetails.Local localStart = raceLegDetails.LocalStart;
			// Finish
			RaceLegInfosDetails.Local localFinish = raceLegDetails.LocalFinish;
			// Start then finish are filled in turn; each yield waits for that side's flag
			// download.
			yield return m_setupStart.Setup(localStart.CityName, localStart.CountryCodeDisplay, localStart.CountryCodeFlag,
																localStart.Coord, raceLegDetails.StartDateTime, raceLegDetails.StartDateTS);

			yield return m_setupFinish.Setup(localFinish.CityName, localFinish.CountryCodeDisplay, localFinish.CountryCodeFlag,
																localFinish.Coord, raceLegDetails.CloseDateTime, raceLegDetails.CloseDateTS);


			// Estimation
			m_setupEstimation.Setup(raceLegDetails.TotalDistanceMilesEstimated, raceLegDetails.TotalTimeS);

			
			// NumSkippers
			Localizator localizator;
			Game gameInstance = Game.Instance;
			localizator = gameInstance != null ? gameInstance.Localizator : null;
			// A count of 0 or less hides the label instead of showing "0 skippers".
			if (raceLegDetails.TotalNumSkippers > 0)
			{
				m_labelNumSkippers.gameObject.SetActive(true);
				// Uses the localized "{0} skippers" pattern when a Localizator exists, otherwise
				// the English pattern, both prefixed by "= ".
				m_labelNumSkippers.text =	localizator != null ?
										String.Format("= {0}", String.Format(localizator.GetLoc("vro.app.general.skippersNb", "{0} skippers"), VRStringUtils.FloatToString(raceLegDetails.TotalNumSkippers, 0, 1, false, true, false)))
										:
										String.Format("= {0}", String.Format("{0} skippers", VRStringUtils.FloatToString(raceLegDetails.TotalNumSkippers, 0, 1, false, true, false)));
			}
			else
			{
				m_labelNumSkippers.gameObject.SetActive(false);
			}

			// Update finish delay
			if (shouldUpdateFinishDelay)
			{
				// Keeps the finish animation at least 0.1 s behind the start one: start delay 0.5
				// s and gauge delay 0.3 s give 0.6 s.
				m_animFinish.DelayTimeS = Mathf.Max(m_animStart.DelayTimeS + 0.1f, finishDelayTimeS);
			}
		}




		[Serializable]
		public struct LocalSetup
		{
			[SerializeField]
			private Text m_labelCity;
			[SerializeField]
			private Text m_labelCountry;
			[SerializeField]
			private Image m_iconFlag;
			[SerializeField]
			private Text m_labelCoord;
			[SerializeField]
			private Text m_labelDate;


			//########################################//
			// Public Methods
			//########################################//
			public IEnumerator Setup(string cityName, string countryCodeDisplay, string countryCodeFlag, Vector2 coords, DateTime? dateNullable, long? dateTSNullable)
			{
				m_labelCity.text = cityName;
				m_labelCountry.text = countryCodeDisplay != null ? countryCodeDisplay.ToUpper() : null;
				if (m_labelCoord != null)
				{
					// NaN in either coordinate clears the label; note CoordToString receives y
					// before x.
					if (!float.IsNaN(coords.x) && !float.IsNaN(coords.y))
					{
						m_labelCoord.text = VRStringUtils.CoordToString(coords.y, coords.x);
					}
					else
					{
						m_labelCoord.text = null;
					}
				}

				// The DateTime wins; the timestamp is tried only when the DateTime is null, and
				// the label is cleared when both are null.
				if (!_SetupDate(dateNullable, m_labelDate) && !_SetupDate(dateTSNullable, m_labelDate))
				{
					m_labelDate.text = null;
				}


				// No flag code clears the override sprite so a previous flag doesn't linger.
				if (String.IsNullOrEmpty(countryCodeFlag))
				{
					m_iconFlag.overrideSprite = null;
				}
				else
				{
					// The callback uses a local copy of the image reference because a lambda
					// inside a struct member cannot capture this.
					Image iconFlag = m_iconFlag;
					// The URL uses the 64 size segment and the upper-cased country code.
					string url = Constants.REMOTE_FLAGS_BASE_IMG_URL + "/" + 64 + "/" + countryCodeFlag.ToUpper() + ".png";
					yield return ImageUtils.LoadImage(url, (tex2D) =>
				    {
				        if (tex2D != null)
				        {
				            ImageUtils.SetTextureToImage(tex2D, iconFlag);
				        }
				        else
				        {
							// A failed load clears the flag rather than leaving a stale one.
							iconFlag.overrideSprite = null;
				        }
				    });
				}
			}

			//########################################//
			// Private Methods
			//########################################//
			private bool _SetupDate(DateTime? startDateNullable, Text label)
			{
				if (startDateNullable != null)
				{
					// Converted to local time and shown with the "g" short date and time pattern.
					label.text = TimeUtils.DateTimeToString(((DateTime)startDateNullable).ToLocalTime(), "g");
					return true;
				}
				return false;
			}

			private bool _SetupDate(long? timeStampNullable, Text label)
			{
				if (timeStampNullable != null)
				{
					label.text = TimeUtils.TimeStampToDateTimeString(((long)timeStampNullable), "g");
					return true;
				}
				return false;
			}
		}// LocalSetup

		[Serializable]
		public struct EstimationSetup
		{
			[SerializeField]
			private Text m_labelDist;
			[SerializeField]
			private Text m_labelTime;


			//########################################//
			// Public Methods
			//########################################//
			public void Setup(int distMiles, long timeSeconds)
			{
				Game gameInstance = Game.Instance;
				PlayerPreferences playerPreferences = gameInstance != null ? gameInstance.Preferences : null;
				bool isUsingMetric = playerPreferences != null ? playerPreferences.IsUsingMetric : false;
				Localizator localizator = gameInstance != null ? gameInstance.Localizator : null;
				if (localizator != null)
				{
					// Metric multiplies by 1.852, turning nautical miles into kilometres: 100
					// becomes 185.2 before formatting. The whole label is lower-cased.
					m_labelDist.text = string.Format("≈ {0} {1}", VRStringUtils.FloatToString(isUsingMetric ? distMiles * 1.852f : distMiles), (localizator.GetLoc(isUsingMetric ? "vro.app.general.Km" : "vro.app.general.Mille", isUsingMetric ? "km" : "nm"))).ToLower();
				}
				else
				{
					m_labelDist.text = string.Format("≈ {0} {1}", VRStringUtils.FloatToString(isUsingMetric ? distMiles * 1.852f : distMiles), (isUsingMetric ? "km" : "nm")).ToLower();
				}
				
				_SetupTime(timeSeconds, localizator);
			}

			//########################################//
			// Private Methods
			//########################################//
			private void _SetupTime(long timeSeconds, Localizator localizator)
			{
				// Picks one unit: 86400 s or more shows days, 3600 s or more shows hours,
				// otherwise minutes. Counts use integer division, so 10000 s shows 2 hours.
				if (timeSeconds > 3599L)
				{
					// > 1h
					if (timeSeconds > 86399L)
					{
						// > 1day
						string singPrefix = timeSeconds < 172800L ? "vro.app.general.Day" : "vro.app.general.Days";
						string singStr = timeSeconds < 172800L ? "day" : "days";
						// Under two days reads 1 day; 200000 s gives 200000 / 86400 = 2 days,
						// truncated.
						m_labelTime.text = string.Format("≈ {0} {1}", VRStringUtils.FloatToString(timeSeconds < 172800L ? 1f : timeSeconds / 86400L), (localizator != null ? localizator.GetLoc(singPrefix, singStr) : singStr)).ToLower();
						return;
					}
					// Hour
					string singPrefix1 = timeSeconds < 7200L ? "vro.app.general.Hour" : "vro.app.general.Hours";
					string singStr1 = timeSeconds < 7200L ? "hour" : "hours";
					m_labelTime.text = string.Format("≈ {0} {1}", VRStringUtils.FloatToString(timeSeconds < 7200L ? 1f : timeSeconds / 3600L), (localizator != null ? localizator.GetLoc(singPrefix1, singStr1) : singStr1)).ToLower();
					return;
				}
				// Min
				string singPrefix2 = timeSeconds < 120L ? "vro.app.general.Minute" : "vro.app.general.Minutes";
				string singStr2 = timeSeconds < 120L ? "minute" : "minutes";
				// Under 120 s, including zero or negative input, always reads 1 minute, and that
				// 1f goes straight into string.Format without FloatToString.
				if (timeSeconds >= 120L)
				{
					m_labelTime.text = string.Format("≈ {0} {1}", VRStringUtils.FloatToString(timeSeconds / 60L), (localizator != null ? localizator.GetLoc(singPrefix2, singStr2) : singStr2)).ToLower();
				}
				else
				{
					m_labelTime.text = string.Format("≈ {0} {1}", 1f, (localizator != null ? localizator.GetLoc(singPrefix2, singStr2) : singStr2)).ToLower();
				}
			}
		}
	}// ContentSetup


	[Serializable]
	public struct GaugeSetup
	{
		/// <summary>
		/// Set by Setup and cleared when the tween ends or on Reset; Update returns early while
		/// false.
		/// </summary>
		[HideInInspector]
		public bool IsSetup;
		
		[SerializeField]
		private float m_maxAnimTimeS;
		[SerializeField]
		private float m_animDelayTimeS;
		[SerializeField]
		private Transitions.Type m_animTransitionType;

		[SerializeField]
		private RectTransform m_gaugeBackTransform;
		/// <summary>
		/// Not serialized; Setup fetches it from m_gaugeTopGameObject each time.
		/// </summary>
		private RectTransform m_gaugeTopTransform;
		[SerializeField]
		private RectTransform m_headTransform;
		[SerializeField]
		private float m_headMargins;

		[SerializeField]
		private GameObject m_gaugeTopGameObject;

		private Tween m_tween;


		//########################################//
		// Public Methods
		//########################################//
		public float Setup(float completionRatio)
		{
			// Setup must run before Update or the tween callback, since it creates the tween and
			// caches this transform.
			m_gaugeTopTransform = m_gaugeTopGameObject.GetComponent<RectTransform>();
			m_tween = new Tween(m_gaugeTopGameObject);

			// Limits the ratio to 0..1, with NaN and non-positive values becoming 0.
			completionRatio = !float.IsNaN(completionRatio) && completionRatio > 0f ? Mathf.Min(completionRatio, 1f) : 0f;
			float animationTimeS = m_maxAnimTimeS * completionRatio;
			// With a 2 s maximum, a 0.5 s delay and a ratio of 0.75, the fill lasts 1.5 s, so 2 s
			// is returned.
			float finishDelayTimeS = m_animDelayTimeS + animationTimeS;
			// Tweens the top bar's width from 0 to the back bar's width times the ratio, starting
			// after the delay.
			m_tween.TweenFunctionFloat(_OnTweenUpdate, 0f, m_gaugeBackTransform.rect.width * completionRatio, m_animTransitionType, animationTimeS, m_animDelayTimeS);

			// Collapses the bar and hides the head so nothing shows during the delay.
			m_gaugeTopTransform.sizeDelta = new Vector2(0f, m_gaugeTopTransform.sizeDelta.y);
			m_headTransform.anchoredPosition = new Vector2(m_gaugeBackTransform.anchoredPosition.x, 0f);
			m_headTransform.gameObject.SetActive(false);

			IsSetup = true;

			return finishDelayTimeS;
		}

		public void Update()
		{
			if (!IsSetup)
			{
				return;
			}

			if (m_tween == null)
			{
				return;
			}

			// A false return means the animation is over; dropping the tween stops further
			// callbacks.
			if (!m_tween.Update())
			{
				m_tween = null;
				IsSetup = false;
			}
		}

		public void Reset()
		{
			IsSetup = false;
			m_tween = null;
		}



		//########################################//
		// Private Methods
		//########################################//
		private void _OnTweenUpdate(float width)
		{
			m_gaugeTopTransform.sizeDelta = new Vector2(width, m_gaugeTopTransform.sizeDelta.y);
			float headPosX = m_gaugeBackTransform.anchoredPosition.x + width;
			// Hides the head near either end: with a margin of 10 on a 200-wide back bar, it shows
			// only for positions between 10 and 190.
			if (headPosX < m_headMargins || headPosX > m_gaugeBackTransform.rect.width - m_headMargins)
			{
				m_headTransform.gameObject.SetActive(false);
				return;
			}
			
			m_headTransform.anchoredPosition = new Vector2(m_gaugeBackTransform.anchoredPosition.x + width, 0f);
			m_headTransform.gameObject.SetActive(true);
		}
	}
}
