/*
 * Keeps the tutorial's wind panel and map prediction in step with the tutorial boat. In each
 * LateUpdate it reads the boat's heading and computes the signed TWA. It fills the TWA, side and
 * speed labels and places a dotted prediction line with one marker per entry in Hours. The line
 * length comes from the foc or spi curve chosen by IsInFoc. On request it also draws a separate
 * suggestion line: the segment up to +4h uses one color and the rest a second one. OnAwake creates
 * the dot lines and the pooled hour markers that LateUpdate, DrawSuggestion and ClearSuggestion
 * all rely on.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialWind : Singleton<TutorialWind>
{
	/// <summary>
	/// Chooses which curve (foc or spi) drives the speed label, the prediction length and the
	/// default of GetSpeed.
	/// </summary>
	public bool IsInFoc;

	[Header("Wind")]
	[SerializeField]
	private Transform m_windDirArrowTransform;

	[Header("Infos")]
	[SerializeField]
	private Text m_labelWindSpeedValue;

	[SerializeField]
	private Text m_labelWindSpeedMetric;

	[SerializeField]
	private Text m_labelTwa;

	[SerializeField]
	private Text m_labelTwaSide;

	[SerializeField]
	private Text m_labelSpeed;

	[SerializeField]
	private Transform m_iconTwaTransform;

	[Header("Vpps")]
	[SerializeField]
	private AnimationCurve m_fakeVppsFoc;

	[SerializeField]
	private AnimationCurve m_fakeVppsSpi;

	[Header("Prediction")]
	[SerializeField]
	private Transform m_predictionContainer;

	private SimpleDotLine m_predictionDotLine;

	private SimpleDotLine m_suggestionDotLineValid;

	private SimpleDotLine m_suggestionDotLineExtra;

	/// <summary>
	/// Color for the suggestion segment up to +4h and for suggestion markers at hours up to 4.
	/// </summary>
	private Color m_suggestionLineColor = ColorExtensions.FromHexa(default(Color), "FF9F29FF", 256);

	private Color m_suggestionExtraLineColor = ColorExtensions.FromHexa(default(Color), "FFFFFF99", 128);

	/// <summary>
	/// Last signed TWA computed by _UpdateTwa; GetSpeed uses its absolute value by default.
	/// </summary>
	private float m_currenTwa;

	private Vector3 m_predictionTarget = Vector3.zero;

	private Vector3 m_predictionOrig = Vector3.zero;

	/// <summary>
	/// Set once the prediction markers have been activated and labeled, so later frames only move
	/// them.
	/// </summary>
	private bool m_isPredictionDisplayed;

	/// <summary>
	/// Two-point buffer reused every frame for the prediction line.
	/// </summary>
	private Vector3[] m_positions = new Vector3[2];

	/// <summary>
	/// Marker hours along the line; the last entry (24) sits at the full line length, and 12 and 24
	/// use the circle prefab.
	/// </summary>
	private static int[] Hours = new int[6] { 1, 2, 3, 6, 12, 24 };

	private System.Collections.Generic.List<GameObject> m_hourDots = new System.Collections.Generic.List<GameObject>();

	private System.Collections.Generic.List<TMPro.TextMeshPro> m_hourDotsLabels = new System.Collections.Generic.List<TMPro.TextMeshPro>();

	private System.Collections.Generic.List<GameObject> m_suggestionHourDots = new System.Collections.Generic.List<GameObject>();

	private System.Collections.Generic.List<TMPro.TextMeshPro> m_suggestionHourDotsLabels = new System.Collections.Generic.List<TMPro.TextMeshPro>();

	public bool ShoulDisplayPrediction = true;

	[Range(0f, 360f)]
	public float WindAngleDegrees = 190f;

	[Range(2f, 70f)]
	public float WindSpeedKnots = 20f;

	[SerializeField]
	private float m_speedMultiplier = 2f;

	[SerializeField]
	private float m_lengthMultiplier = 6f;

	/// <summary>
	/// For each hour it creates a prediction marker and a separate suggestion marker, both inactive
	/// under the prediction container, keeping list indices aligned with Hours.
	/// </summary>
	protected override void OnAwake()
	{
		m_labelWindSpeedValue.text = VRStringUtils.FloatToString(WindSpeedKnots);
		m_labelWindSpeedMetric.text = ((Game.Instance != null && Game.Instance.Localizator != null) ? Game.Instance.Localizator.GetLoc($"vro.app.general.Nds", "Nds") : "Nds");
		m_predictionDotLine = new SimpleDotLine();
		m_suggestionDotLineExtra = new SimpleDotLine();
		m_suggestionDotLineValid = new SimpleDotLine();
		m_predictionDotLine.SetEnabled(value: false);
		Object dotPrefab = Resources.Load("Prefabs/Map/Prediction/PredictionDotTutorial");
		Object dotCirclePrefab = Resources.Load("Prefabs/Map/Prediction/PredictionDotCircleTutorial");
		int[] hours = Hours;
		foreach (int hour in hours)
		{
			GameObject gameObject = Object.Instantiate((hour == 12 || hour == 24) ? dotCirclePrefab : dotPrefab) as GameObject;
			gameObject.SetActive(value: false);
			gameObject.transform.SetParent(m_predictionContainer, worldPositionStays: false);
			m_hourDots.Add(gameObject);
			m_hourDotsLabels.Add(gameObject.GetComponentInChildren<TMPro.TextMeshPro>(true));
			// The suggestion marker is cloned from the prediction marker just made, so it uses the
			// same prefab choice.
			gameObject = Object.Instantiate(gameObject);
			gameObject.SetActive(value: false);
			gameObject.transform.SetParent(m_predictionContainer, worldPositionStays: false);
			m_suggestionHourDots.Add(gameObject);
			TMPro.TextMeshPro componentInChildren = gameObject.GetComponentInChildren<TMPro.TextMeshPro>(true);
			m_suggestionHourDotsLabels.Add(componentInChildren);
			// Hours 1, 2 and 3 get the first suggestion color; 6, 12 and 24 get the second.
			componentInChildren.color = ((hour <= 4) ? m_suggestionLineColor : m_suggestionExtraLineColor);
			gameObject.GetComponentInChildren<SpriteRenderer>(true).color = componentInChildren.color;
		}
		// The arrow is rotated by 360 minus the wind angle; for the default of 190 that gives a z
		// rotation of 170.
		m_windDirArrowTransform.localEulerAngles = new Vector3(0f, 0f, 360f - WindAngleDegrees);
	}

	private void LateUpdate()
	{
		// While the boat is inactive only the labels are reset; any prediction already shown is
		// neither updated nor hidden.
		if (!Singleton<TutorialBoat>.Instance.gameObject.activeSelf)
		{
			m_labelTwaSide.text = "-";
			m_iconTwaTransform.localScale = Vector3.one;
			m_labelTwa.text = "-";
			m_labelSpeed.text = "-";
		}
		else
		{
			_UpdateTwa();
			_UpdatePrediction();
		}
	}

	/// <summary>
	/// A NaN twa means the absolute current TWA is used, and a null mode falls back to IsInFoc. The
	/// curve value is scaled by m_speedMultiplier, so a curve value of 5 with the default 2 returns
	/// 10.
	/// </summary>
	public float GetSpeed(float twa = float.NaN, bool? isInFocNullable = null)
	{
		if (float.IsNaN(twa))
		{
			twa = Mathf.Abs(m_currenTwa);
		}
		bool isInFoc = isInFocNullable ?? IsInFoc;
		return (isInFoc ? m_fakeVppsFoc.Evaluate(twa) : m_fakeVppsSpi.Evaluate(twa)) * m_speedMultiplier;
	}

	/// <summary>
	/// The length uses the raw curve value times m_lengthMultiplier, without m_speedMultiplier.
	/// With angle = heading + 90, the offset works out to (sin heading, cos heading), so heading 0
	/// points along +y and 90 along +x, matching the heading computed by the tutorial step.
	/// </summary>
	public void DrawSuggestion(float twa, float heading, bool isInFoc)
	{
		float speed = (isInFoc ? m_fakeVppsFoc.Evaluate(twa) : m_fakeVppsSpi.Evaluate(twa));
		float length = speed * m_lengthMultiplier;
		float angleDeg = heading + 90f;
		float angleRad = angleDeg * Mathf.Deg2Rad;
		Vector3 position = Singleton<TutorialBoat>.Instance.Position;
		Vector3 to = position;
		to.x -= Mathf.Cos(angleRad) * length;
		to.y += Mathf.Sin(angleRad) * length;
		_DrawSuggestion(position, to);
	}

	public void ClearSuggestion()
	{
		foreach (GameObject suggestionHourDot in m_suggestionHourDots)
		{
			suggestionHourDot.SetActive(value: false);
		}
		m_suggestionDotLineExtra.SetEnabled(value: false);
		m_suggestionDotLineValid.SetEnabled(value: false);
	}

	private void _UpdateTwa()
	{
		m_currenTwa = SailUtils.GetTWA180(WindAngleDegrees, Singleton<TutorialBoat>.Instance.Heading);
		bool isPortTwa = m_currenTwa < 0f;
		m_labelTwa.text = $"{VRStringUtils.FloatToString(m_currenTwa, 0u, 1u, isZeroDisplayable: false, isForceFract: false, isNegativeDisplayable: true)}°";
		Localizator localizator = ((!(Game.Instance != null)) ? null : Game.Instance.Localizator);
		m_labelTwaSide.text = (isPortTwa ? ((localizator != null) ? localizator.GetLoc("vro.app.general.BabordAbbrev", "Port.") : "Port.") : ((localizator != null) ? localizator.GetLoc("vro.app.general.TribordAbbrev", "Strb.") : "Strb."));
		m_iconTwaTransform.localScale = new Vector3((float)(isPortTwa ? (-1) : 1), 1f, 1f);
	}

	private void _UpdatePrediction()
	{
		if (!ShoulDisplayPrediction)
		{
			if (!m_isPredictionDisplayed)
			{
				return;
			}
			m_predictionDotLine.SetEnabled(value: false);
			foreach (GameObject hourDot in m_hourDots)
			{
				hourDot.SetActive(value: false);
			}
			m_isPredictionDisplayed = false;
			return;
		}
		// The curves are sampled with the absolute TWA, so port and starboard give the same speed.
		float absTwa = ((m_currenTwa < 0f) ? (0f - m_currenTwa) : m_currenTwa);
		float speed = (IsInFoc ? m_fakeVppsFoc.Evaluate(absTwa) : m_fakeVppsSpi.Evaluate(absTwa));
		m_labelSpeed.text = VRStringUtils.FloatToString(speed * m_speedMultiplier);
		float length = speed * m_lengthMultiplier;
		float angleDeg = Singleton<TutorialBoat>.Instance.Heading + 90f;
		float angleRad = angleDeg * Mathf.Deg2Rad;
		// Both the origin and the target start at the boat position; the target is then pushed out
		// along the heading in the same way as in DrawSuggestion.
		m_predictionTarget = (m_predictionOrig = Singleton<TutorialBoat>.Instance.Position);
		m_predictionTarget.x -= Mathf.Cos(angleRad) * length;
		m_predictionTarget.y += Mathf.Sin(angleRad) * length;
		m_positions[0] = m_predictionOrig;
		m_positions[1] = m_predictionTarget;
		m_predictionDotLine.EnableAndReset(m_positions, "Prefabs/Misc/DotTutorial", "Prefabs/Misc/DotTutorial", 2f, 1f, isRespectLoadScale: false, m_predictionContainer, 0.25f, 0f);
		int dotIndex = 0;
		float lastHour = ArrayTools.Last(Hours);
		string text = "+{0}h";
		int[] hours = Hours;
		foreach (int hour in hours)
		{
			// Each marker sits at hour / 24 of the line, so +6h is a quarter of the way and +24h
			// is at the end.
			Vector3 position = Vector3.Lerp(m_predictionOrig, m_predictionTarget, (float)hour / lastHour);
			GameObject gameObject = m_hourDots[dotIndex];
			gameObject.transform.position = position;
			// The markers are activated, moved to last sibling and labeled only on the first frame
			// after showing; later frames only reposition them.
			if (!m_isPredictionDisplayed)
			{
				gameObject.SetActive(value: true);
				gameObject.transform.SetAsLastSibling();
				TMPro.TextMeshPro textMeshPro = m_hourDotsLabels[dotIndex];
				textMeshPro.text = string.Format(text, hour);
			}
			dotIndex++;
		}
		m_isPredictionDisplayed = true;
	}

	private void _DrawSuggestion(Vector3 from, Vector3 to)
	{
		// Hides the previous suggestion first, so each call fully replaces it.
		ClearSuggestion();
		int dotIndex = 0;
		float lastHour = ArrayTools.Last(Hours);
		string text = "+{0}h";
		int[] hours = Hours;
		foreach (int hour in hours)
		{
			Vector3 position = Vector3.Lerp(from, to, (float)hour / lastHour);
			GameObject gameObject = m_suggestionHourDots[dotIndex];
			gameObject.transform.position = position;
			gameObject.SetActive(value: true);
			gameObject.transform.SetAsLastSibling();
			TMPro.TextMeshPro textMeshPro = m_suggestionHourDotsLabels[dotIndex];
			textMeshPro.text = string.Format(text, hour);
			dotIndex++;
		}
		// The split point lies at 4/24 of the line, between the +3h and +6h markers. The
		// first-colored segment runs from the boat to this point and the second from there to the
		// end.
		Vector3 startPosition = Vector3.Lerp(from, to, 4f / lastHour);
		m_suggestionDotLineExtra.EnableAndReset(new Vector3[2] { startPosition, to }, "Prefabs/Misc/DotTutorial", "Prefabs/Misc/DotTutorial", 2f, 1f, isRespectLoadScale: false, m_predictionContainer, 0.25f, 0f, 0u, isAutoDisable: false, isDisableGameObjectWhenHidden: false, m_suggestionExtraLineColor);
		m_suggestionDotLineValid.EnableAndReset(new Vector3[2] { from, startPosition }, "Prefabs/Misc/DotTutorial", "Prefabs/Misc/DotTutorial", 2f, 1f, isRespectLoadScale: false, m_predictionContainer, 0.25f, 0f, 0u, isAutoDisable: false, isDisableGameObjectWhenHidden: false, m_suggestionLineColor);
	}
}
