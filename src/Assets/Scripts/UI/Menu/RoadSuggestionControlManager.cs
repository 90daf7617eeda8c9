/*
 * Sells a route suggestion for the player's boat, draws it on the map and applies it to the boat
 * controls. On enable the popup shows the purchase view with the HL card cost. The purchase button
 * launches the navigation helper, and its callback stores the suggested points and hour markers,
 * draws them, fills the sail, speed, heading, TWA and regulator fields, then spends the card.
 * After a successful purchase, validating copies heading, TWA, regulator and sail into the control
 * managers and pushes them to the server. Update redraws the route while the map moves, and
 * disabling clears it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RoadSuggestionControlManager : Singleton<RoadSuggestionControlManager> {
	/// <summary>
	/// Uses activeInHierarchy, so this is false when the result container is enabled but a parent
	/// is inactive.
	/// </summary>
	public bool IsShowingResult
	{
		get { return AfterPurchaseContainer.activeInHierarchy; }
	}
	[SerializeField]
	private OverlayPopupBase popup;
	[SerializeField]
	private GameObject BeforePurchaseContainer;
	[SerializeField]
	private GameObject AfterPurchaseContainer;
	[SerializeField]
	private GameObject loadingContainer;
	[SerializeField]
	private Text cardCostText;
	[SerializeField]
	private Text cardPossessedText;
	[SerializeField]
	private GameObject redCirclePicto;
	[SerializeField]
	private Text sailNameText;
	[SerializeField]
	private Image sailIcon;
	[SerializeField]
	private Text sailSpeedValueText;
	[SerializeField]
	private Text sailSpeedUnitText;
	[SerializeField]
	private Text headAngleText;
	[SerializeField]
	private Text twaAngleText;
	[SerializeField]
	private Text twaSideText;
	[SerializeField]
	private Image regulatorIcon;
	[SerializeField]
	private Image regulatorIconBg;
	[SerializeField]
	private Color regulatorIconColorOff;
	[SerializeField]
	private Color regulatorIconColorOn;
	[SerializeField]
	private Color regulatorIconBgOff;
	[SerializeField]
	private Color regulatorIconBgOn;
	[SerializeField]
	private Sprite regulatorIconOff;
	[SerializeField]
	private Sprite regulatorIconOn;
	[SerializeField]
	public GameObject validateRoadButton;
	[SerializeField]
	private MapDisplayGrid m_grid;
	[SerializeField]
	private Transform m_suggestionLineContainer;
	[SerializeField]
	private Color m_suggestionLineColor;
	[SerializeField]
	private Color m_suggestionExtraLineColor;
	/// <summary>
	/// Null until a helper response carries a value, and reset to null at the start of each
	/// response; OnValidateRoadClick applies the route only when it is set.
	/// </summary>
	private NavigationHelperSuggestion? roadSuggestion;
	private CardsManager cardsManager;
	private SimpleDotLine m_suggestionValidDotLine = new SimpleDotLine();
	private SimpleDotLine m_suggestionExtraDotLine = new SimpleDotLine();
	/// <summary>
	/// These four lists are replaced by the suggestion's own lists in OnNavigationHelperResponse
	/// and emptied again by _ClearSuggestionLine.
	/// </summary>
	private List<Vector2> m_suggestionValidCoords = new List<Vector2>();
	private List<NavigationHelperSuggestion.HourData> m_suggestionValidHours = new List<NavigationHelperSuggestion.HourData>();
	private List<Vector2> m_suggestionExtraCoords = new List<Vector2>();
	private List<NavigationHelperSuggestion.HourData> m_suggestionExtraHours = new List<NavigationHelperSuggestion.HourData>();
	/// <summary>
	/// Pools of hour-marker dots: they grow on demand, are reused on later draws, and are
	/// deactivated rather than destroyed.
	/// </summary>
	private List<GameObject> m_suggestionHoursDotGos = new List<GameObject>();
	private List<GameObject> m_suggestionExtraHoursDotGos = new List<GameObject>();
	/// <summary>
	/// Default colours; Unity applies serialized inspector values after construction, so these only
	/// apply when nothing is serialized.
	/// </summary>
	public RoadSuggestionControlManager()
		: base()
	{
		m_suggestionLineColor = ColorExtensions.FromHexa(default(Color), "FF9F29FF", 256);
		m_suggestionExtraLineColor = ColorExtensions.FromHexa(default(Color), "FFFFFF", 60);
	}
	public bool IsComputing
	{
		get
		{
			// True only while the loading view is the one visible view of the three, which is the
			// state between the purchase click and the helper's answer.
			return base.gameObject.activeSelf && !BeforePurchaseContainer.activeSelf && !AfterPurchaseContainer.activeSelf && loadingContainer.activeSelf;
		}
	}
	/// <summary>
	/// Looks the grid up by the MapDisplay tag on first use and caches it; it can still return null
	/// if no tagged object exists.
	/// </summary>
	protected MapDisplayGrid _Grid
	{
		get
		{
			if (m_grid == null)
			{
				GameObject gridGameObj = GameObject.FindGameObjectWithTag("MapDisplay");
				if (gridGameObj != null)
				{
					m_grid = gridGameObj.GetComponent<MapDisplayGrid>();
				}
			}
			return m_grid;
		}
	}
	protected override void OnAwake()
	{
		cardsManager = Singleton<CardsManager>.Instance;
	}
	/// <summary>
	/// Each opening starts in the purchase view, with the HL card cost and the owned count
	/// refreshed.
	/// </summary>
	private void OnEnable()
	{
		BeforePurchaseContainer.SetActive(true);
		AfterPurchaseContainer.SetActive(false);
		loadingContainer.SetActive(false);
		cardsManager.FormatCardCostText(cardCostText, cardPossessedText, redCirclePicto, BoatCardType.HL, 0);
	}
	/// <summary>
	/// Clearing here means reopening the popup never shows a route from an earlier session.
	/// </summary>
	private void OnDisable()
	{
		_ClearSuggestionLine();
	}
	/// <summary>
	/// Redraws only while the map is moving, with isInit false, so dots and lines are repositioned
	/// but label text and colours are not rebuilt.
	/// </summary>
	private void Update()
	{
		if (_Grid.IsMapStill)
		{
			return;
		}
		_DrawSuggestion();
	}
	/// <summary>
	/// No card is spent here; the card is bought only after the helper answers, in
	/// OnNavigationHelperResponse.
	/// </summary>
	public void OnPurchaseButtonClick()
	{
		if (!cardsManager.CheckIfCanAfford(BoatCardType.HL, 0, true))
		{
			_ClosePopup();
			return;
		}
		BeforePurchaseContainer.SetActive(false);
		loadingContainer.SetActive(true);
		Singleton<NavigationHelper>.Instance.Launch(OnNavigationHelperResponse);
	}
	/// <summary>
	/// Full redraw that also rebuilds the hour labels, their colliders and their colours.
	/// </summary>
	public void RefreshSuggestionLine()
	{
		_DrawSuggestion(true);
	}
	private void _DrawSuggestion(bool isInit = false)
	{
		// Without valid points both dot lines are cleared and the method returns; hour dots are
		// left as they are.
		int validPointsCount = ((m_suggestionValidCoords != null) ? m_suggestionValidCoords.Count : 0);
		if (validPointsCount == 0)
		{
			if (m_suggestionValidDotLine.Count > 0)
			{
				m_suggestionValidDotLine.Clear(false);
			}
			if (m_suggestionExtraDotLine.Count > 0)
			{
				m_suggestionExtraDotLine.Clear(false);
			}
			return;
		}
		List<Vector3> p_suggestionPts = new List<Vector3>();
		Vector2 coords;
		// Samples about 20 points. With 45 points, iter is 3, so indices 1, 4, …, 43 are taken,
		// plus the first and the last point, for 17 points. With 20 or fewer points, every point
		// is used.
		int iter = Mathf.CeilToInt(validPointsCount / 20f);
		float dotHeight = 0.70000005f;
		coords = m_suggestionValidCoords[0];
		// Coordinates are passed as (y, x). This first call gets NaN as height, and the w of its
		// result is kept as lineHeight and passed to every later point of both lines.
		Vector4 startPt = _Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, float.NaN, dotHeight) + (Vector4)_Grid.WorldOffset;
		float lineHeight = startPt.w;
		p_suggestionPts.Add(startPt);
		for (int i = 1; i < validPointsCount - 1; i += iter)
		{
			coords = m_suggestionValidCoords[i];
			p_suggestionPts.Add((Vector3)_Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, lineHeight, dotHeight) + _Grid.WorldOffset);
		}
		coords = m_suggestionValidCoords[validPointsCount - 1];
		p_suggestionPts.Add((Vector3)_Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, lineHeight, dotHeight) + _Grid.WorldOffset);
		// m_grid is read directly here; it has been filled by the _Grid calls above.
		m_suggestionValidDotLine.EnableAndReset(p_suggestionPts.ToArray(), "Prefabs/Misc/Dot", "Prefabs/Misc/Dot", 0.6f, m_grid.ResolutionRatioMultiplier, _Grid.Resolution <= 2f, m_suggestionLineContainer, 0.11f, 0f, 0u, false, true, m_suggestionLineColor);
		// The extra line reuses validPointsCount and lineHeight from the valid line. Its loop
		// starts at index 0 because it has no separately added first point.
		validPointsCount = ((m_suggestionExtraCoords != null) ? m_suggestionExtraCoords.Count : 0);
		if (validPointsCount > 0)
		{
			iter = Mathf.CeilToInt(validPointsCount / 20f);
			dotHeight = 0.5f;
			p_suggestionPts.Clear();
			// With a single extra point the loop does not run, and only the last point is added.
			for (int j = 0; j < validPointsCount - 1; j += iter)
			{
				coords = m_suggestionExtraCoords[j];
				p_suggestionPts.Add((Vector3)_Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, lineHeight, dotHeight) + _Grid.WorldOffset);
			}
			coords = m_suggestionExtraCoords[validPointsCount - 1];
			p_suggestionPts.Add((Vector3)_Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, lineHeight, dotHeight) + _Grid.WorldOffset);
			m_suggestionExtraDotLine.FirstIterationPCSkip = 0f;
			m_suggestionExtraDotLine.EnableAndReset(p_suggestionPts.ToArray(), "Prefabs/Misc/Dot", "Prefabs/Misc/Dot", 0.6f, m_grid.ResolutionRatioMultiplier, _Grid.Resolution <= 2f, m_suggestionLineContainer, 0.11f, 0f, 0u, false, true, m_suggestionExtraLineColor);
		}
		GameObject go;
		Vector3 dotLocalScale = Vector3.one * 0.25f * _Grid.ResolutionRatioMultiplier;
		// Reset to NaN so the extra-hour section can tell whether the valid hours produced a start
		// height.
		lineHeight = float.NaN;
		int hoursPtsCount = m_suggestionValidHours.Count;
		int m;
		if (hoursPtsCount > 0)
		{
			dotHeight = 0.75f;
			coords = m_suggestionValidHours[0].Coord;
			startPt = _Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, float.NaN, dotHeight) + (Vector4)_Grid.WorldOffset;
			lineHeight = startPt.w;
			for (m = 0; m < hoursPtsCount; m++)
			{
				if (m >= m_suggestionHoursDotGos.Count)
				{
					go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Misc/DotHelper"), m_suggestionLineContainer) as GameObject;
					m_suggestionHoursDotGos.Add(go);
				}
				else
				{
					go = m_suggestionHoursDotGos[m];
				}
				coords = m_suggestionValidHours[m].Coord;
				// The first dot reuses startPt. The others use lineHeight, so all valid-hour dots
				// sit at the first dot's height.
				go.transform.position = ((m != 0) ? ((Vector3)_Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, lineHeight, dotHeight) + _Grid.WorldOffset) : (Vector3)startPt);
				go.transform.localScale = dotLocalScale;
				go.SetActive(true);
				TextMeshPro lbl = go.GetComponentInChildren<TextMeshPro>();
				// Re-enabled on every draw, so the overlap pass below starts from all labels
				// visible.
				lbl.enabled = true;
				if (isInit)
				{
					lbl.text = Constants.GetLabelTextFromPrevTime(m_suggestionValidHours[m].hour);
					// ForceMeshUpdate refreshes textBounds so the collider can be sized to the new
					// text. An empty label gets its collider disabled instead.
					lbl.ForceMeshUpdate();
					if (!string.IsNullOrEmpty(lbl.text))
					{
						go.GetComponentInChildren<BoxCollider>().size = new Vector3(lbl.textBounds.size.x, lbl.textBounds.size.y, 20f);
					}
					else
					{
						go.GetComponentInChildren<BoxCollider>().enabled = false;
					}
					SpriteRenderer spr = go.GetComponentInChildren<SpriteRenderer>();
					Color col = m_suggestionLineColor;
					go.GetComponentInChildren<TextMeshPro>().color = col;
					spr.color = col;
				}
			}
		}
		int extraHoursPtsCount = m_suggestionExtraHours.Count;
		if (extraHoursPtsCount > 0)
		{
			// When there are no valid hours, lineHeight is still NaN. The first extra dot then
			// computes its own start point, using the dotHeight left by the earlier steps.
			bool isFirstHourDouble = false;
			if (float.IsNaN(lineHeight))
			{
				coords = m_suggestionExtraHours[0].Coord;
				startPt = _Grid.GetWorldPos3DFromCoordWithOffset(coords.y, coords.x, float.NaN, dotHeight) + (Vector4)_Grid.WorldOffset;
				lineHeight = startPt.w;
				isFirstHourDouble = true;
			}
			dotHeight = 0.54999995f;
			for (m = 0; m < extraHoursPtsCount; m++)
			{
				if (m >= m_suggestionExtraHoursDotGos.Count)
				{
					go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Misc/DotHelper"), m_suggestionLineContainer) as GameObject;
					m_suggestionExtraHoursDotGos.Add(go);
				}
				else
				{
					go = m_suggestionExtraHoursDotGos[m];
				}
				coords = m_suggestionExtraHours[m].Coord;
				if (m == 0 && isFirstHourDouble)
				{
					go.transform.position = startPt;
				}
				else
				{
					// Dots after the first are placed without lineHeight, at plain grid height
					// plus the offset.
					go.transform.position = _Grid.GetWorldPos3DFromCoord(coords.y, coords.x, dotHeight) + _Grid.WorldOffset;
				}
				go.transform.localScale = dotLocalScale;
				go.SetActive(true);
				// Unlike valid-hour labels, extra-hour labels are only re-enabled on an init draw.
				if (isInit)
				{
					TextMeshPro lbl2 = go.GetComponentInChildren<TextMeshPro>();
					lbl2.enabled = true;
					lbl2.text = Constants.GetLabelTextFromPrevTime(m_suggestionExtraHours[m].hour);
					lbl2.ForceMeshUpdate();
					if (!string.IsNullOrEmpty(lbl2.text))
					{
						go.GetComponentInChildren<BoxCollider>().size = new Vector3(lbl2.textBounds.size.x, lbl2.textBounds.size.y, 20f);
					}
					else
					{
						go.GetComponentInChildren<BoxCollider>().enabled = false;
					}
					SpriteRenderer spr2 = go.GetComponentInChildren<SpriteRenderer>();
					Color col2 = m_suggestionExtraLineColor;
					go.GetComponentInChildren<TextMeshPro>().color = col2;
					spr2.color = col2;
				}
			}
		}
		// Hides overlapping labels, checking only among valid-hour dots. Each enabled label is
		// tested against every other enabled label's collider, and it is hidden at its first
		// overlap. If dots 0 and 1 overlap, dot 0 is hidden when k is 0. At k = 1, dot 0 is
		// already disabled, so dot 1 stays visible.
		TextMeshPro lblA = null;
		BoxCollider boxA = null;
		BoxCollider boxB = null;
		TextMeshPro lblB = null;
		int dotGosCount = m_suggestionHoursDotGos.Count;
		for (int k = 0; k < dotGosCount; k++)
		{
			lblA = m_suggestionHoursDotGos[k].GetComponentInChildren<TextMeshPro>();
			if (!(lblA == null) && lblA.enabled)
			{
				boxA = lblA.GetComponent<BoxCollider>();
				for (int l = 0; l < dotGosCount; l++)
				{
					if (k != l)
					{
						boxB = m_suggestionHoursDotGos[l].GetComponentInChildren<BoxCollider>();
						lblB = boxB.GetComponent<TextMeshPro>();
						if (!(lblB == null) && lblB.enabled && boxA.bounds.Intersects(boxB.bounds))
						{
							lblA.enabled = false;
							break;
						}
					}
				}
			}
		}
		// Deactivates pooled valid-hour dots from index extraHoursPtsCount + hoursPtsCount upward.
		// With 3 valid hours, 1 extra hour and 6 pooled dots, dots 4 and 5 are hidden.
		for (int n = extraHoursPtsCount + hoursPtsCount; n < dotGosCount; n++)
		{
			go = m_suggestionHoursDotGos[n];
			if (go != null)
			{
				go.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Empties both dot lines and all four data lists, and deactivates every pooled dot, so the
	/// next draw finds no valid points.
	/// </summary>
	private void _ClearSuggestionLine()
	{
		m_suggestionValidDotLine.Clear(false);
		m_suggestionExtraDotLine.Clear(false);
		m_suggestionValidCoords.Clear();
		m_suggestionValidHours.Clear();
		m_suggestionExtraCoords.Clear();
		m_suggestionExtraHours.Clear();
		GameObject go;
		int dotGosCount = m_suggestionHoursDotGos.Count;
		for (int i = 0; i < dotGosCount; i++)
		{
			go = m_suggestionHoursDotGos[i];
			if (go != null)
			{
				go.SetActive(false);
			}
		}
		dotGosCount = m_suggestionExtraHoursDotGos.Count;
		for (int j = 0; j < dotGosCount; j++)
		{
			go = m_suggestionExtraHoursDotGos[j];
			if (go != null)
			{
				go.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Proceeds only if the helper returned a value and both the player and the localizator exist.
	/// Otherwise the route is cleared and the purchase view is restored.
	/// </summary>
	private void OnNavigationHelperResponse(NavigationHelperSuggestion? result)
	{
		roadSuggestion = null;
		PlayerMe me = Game.Instance.PlayersManager.Me;
		Localizator localizator = Game.Instance.Localizator;
		if (result.HasValue && me != null && localizator != null)
		{
			roadSuggestion = result;
			m_suggestionValidCoords = roadSuggestion.Value.ValidPoints;
			m_suggestionValidHours = roadSuggestion.Value.ValidHoursPoints;
			m_suggestionExtraCoords = roadSuggestion.Value.ExtraPoints;
			m_suggestionExtraHours = roadSuggestion.Value.ExtraHoursPoints;
			_DrawSuggestion(true);
			SetSailInfo(roadSuggestion.Value.SailId);
			WindData? wind = Game.Instance.WindsManager.GetWindData(me.Coords.y, me.Coords.x, Game.Instance.WindsManager.StartDeltaHours);
			float boatSpeedKnots = 0f;
			int validSailId = roadSuggestion.Value.SailId;
			// Sail id 10 means the best sail for the suggested heading at the player's position.
			// Ids above 10 carry a sail offset by 10: 13 becomes sail 3, which is replaced by the
			// best sail if it is not valid.
			if (validSailId == 10)
			{
				validSailId = (int)Singleton<SailControlManager>.Instance.GetBestSail(true, 0f, me.Coords.y, me.Coords.x, roadSuggestion.Value.Heading);
			}
			else if (validSailId > 10)
			{
				validSailId -= 10;
				if (!Singleton<SailControlManager>.Instance.IsSailValid((Constants.SailsId)validSailId, true))
				{
					validSailId = (int)Singleton<SailControlManager>.Instance.GetBestSail(true, 0f, me.Coords.y, me.Coords.x, roadSuggestion.Value.Heading);
				}
			}
			if (wind.HasValue)
			{
				// Speed comes from the VPP for the chosen sail, the wind at the player's position
				// and the suggested TWA; it stays 0 when there is no wind data.
				boatSpeedKnots = Game.Instance.VPPDataManager.GetVPPSpeedKnots(validSailId, wind.Value.SpeedKmh, roadSuggestion.Value.TWA, false, false, false);
			}
			if (Game.Instance.Preferences.IsUsingMetric)
			{
				// 1.852 km/h per knot, so 10 knots is 18.52 km/h before formatting.
				sailSpeedValueText.text = VRStringUtils.FloatToString(boatSpeedKnots * 1.852f, 1u, 1u, false, false, false);
				sailSpeedUnitText.text = ((localizator != null) ? localizator.GetLoc("vro.app.general.Kmh", "Km/h") : "Km/h");
			}
			else
			{
				sailSpeedValueText.text = VRStringUtils.FloatToString(boatSpeedKnots, 1u, 1u, false, false, false);
				sailSpeedUnitText.text = ((localizator != null) ? localizator.GetLoc("vro.app.general.Nds", "Nds") : "Nds");
			}
			headAngleText.text = VRStringUtils.FloatToString(roadSuggestion.Value.Heading, 0u, 1u, false, false, false) + "°";
			twaAngleText.text = VRStringUtils.FloatToString(roadSuggestion.Value.TWA, 0u, 1u, false, false, true) + "°";
			// The cast truncates toward zero, so a TWA of -0.5 gives 0 and is shown as starboard.
			if ((int)roadSuggestion.Value.TWA >= 0)
			{
				twaSideText.text = Game.Instance.Localizator.GetLoc("vro.app.general.TribordAbbrev", "Strb.");
			}
			else
			{
				twaSideText.text = Game.Instance.Localizator.GetLoc("vro.app.general.BabordAbbrev", "Port.");
			}
			if (roadSuggestion.Value.ShouldActivateRegulator)
			{
				regulatorIcon.color = regulatorIconColorOn;
				regulatorIconBg.color = regulatorIconBgOn;
				regulatorIcon.sprite = regulatorIconOn;
			}
			else
			{
				regulatorIcon.color = regulatorIconColorOff;
				regulatorIconBg.color = regulatorIconBgOff;
				regulatorIcon.sprite = regulatorIconOff;
			}
			// The card is bought only after the route is drawn; _OnHelperActionPurchased switches
			// the views when the purchase completes. If the card is no longer affordable, the
			// popup closes, and when no popup is assigned the code falls through to reset the
			// views.
			if (cardsManager.CheckIfCanAfford(BoatCardType.HL, 0, true))
			{
				cardsManager.PurchaseAction(_OnHelperActionPurchased, BoatCardType.HL);
				return;
			}
			if (popup != null)
			{
				_ClosePopup();
				return;
			}
		}
		else
		{
			_ClearSuggestionLine();
			Debug.Log("No suggestion found".ColorTo("ffce00ff"));
		}
		// Reached on an empty result, a missing player or localizator, or an unaffordable card
		// with no popup.
		loadingContainer.SetActive(false);
		AfterPurchaseContainer.SetActive(false);
		BeforePurchaseContainer.SetActive(true);
		validateRoadButton.SetActive(false);
	}
	/// <summary>
	/// Clears the map and shows the loading view before applying anything. If the player or either
	/// control manager is missing, nothing is applied and the popup stays open.
	/// </summary>
	public void OnValidateRoadClick()
	{
		_ClearSuggestionLine();
		AfterPurchaseContainer.SetActive(false);
		BeforePurchaseContainer.SetActive(false);
		loadingContainer.SetActive(true);
		if (roadSuggestion.HasValue)
		{
			PlayerMe me = Game.Instance.PlayersManager.Me;
			if (me != null)
			{
				// Active programs and waypoints are set up again with true before the suggested
				// heading is applied.
				if (me.IsProgramActivated)
				{
					Singleton<ProgramControlManager>.Instance.Setup(true);
				}
				if (me.IsWaypointActivated)
				{
					Singleton<WaypointsControlManager>.Instance.Setup(true);
				}
				HeadingControlManager headingCtrl = Singleton<HeadingControlManager>.Instance;
				SailControlManager sailsCtrl = Singleton<SailControlManager>.Instance;
				if (headingCtrl != null && sailsCtrl != null)
				{
					headingCtrl.SetHeading(roadSuggestion.Value.Heading, false);
					headingCtrl.SetTwa(roadSuggestion.Value.TWA, false);
					headingCtrl.SetAutoTwa(roadSuggestion.Value.ShouldActivateRegulator);
					// Ids of 10 and above encode a best-sail choice and are not written. An
					// explicit sail is only pushed when it differs from the current raw sail.
					if (roadSuggestion.Value.SailId < 10 && roadSuggestion.Value.SailId != (int)sailsCtrl.RawSailId)
					{
						sailsCtrl.SailId = (Constants.SailsId)roadSuggestion.Value.SailId;
						sailsCtrl.ForcePush();
					}
					headingCtrl.ForcePush();
					BoatActionsManager actionCtrl = Singleton<BoatActionsManager>.Instance;
					if (actionCtrl != null)
					{
						actionCtrl.PushToServer(true);
					}
					_ClosePopup();
				}
			}
		}
		else
		{
			popup.Close();
		}
	}
	/// <summary>
	/// On success the result view and the validate button are shown. On failure the drawn route is
	/// cleared and the purchase view returns.
	/// </summary>
	private void _OnHelperActionPurchased(bool success)
	{
		loadingContainer.SetActive(false);
		if (success)
		{
			AfterPurchaseContainer.SetActive(true);
			BeforePurchaseContainer.SetActive(false);
			validateRoadButton.SetActive(true);
		}
		else
		{
			_ClearSuggestionLine();
			validateRoadButton.SetActive(false);
			AfterPurchaseContainer.SetActive(false);
			BeforePurchaseContainer.SetActive(true);
		}
	}
	/// <summary>
	/// Does nothing unless all three managers exist; otherwise it pushes heading and sails, sends
	/// the actions to the server and optionally closes the popup.
	/// </summary>
	private void _Push(bool andClose = true)
	{
		HeadingControlManager headingCtrl = Singleton<HeadingControlManager>.Instance;
		SailControlManager sailsCtrl = Singleton<SailControlManager>.Instance;
		BoatActionsManager actionCtrl = Singleton<BoatActionsManager>.Instance;
		if (headingCtrl == null || sailsCtrl == null || actionCtrl == null)
		{
			return;
		}
		headingCtrl.ForcePush();
		sailsCtrl.ForcePush();
		if (actionCtrl != null)
		{
			actionCtrl.PushToServer(true);
		}
		if (andClose)
		{
			_ClosePopup();
		}
	}
	/// <summary>
	/// The name comes from the stored suggestion's id with the offset of 10 removed, while the icon
	/// uses the sailId argument. For id 12, the name is that of sail 2, and the icon is requested
	/// for 12 and tinted with the regulator-off colour.
	/// </summary>
	private void SetSailInfo(int sailId)
	{
		SailControlManager sailCtrl = Singleton<SailControlManager>.Instance;
		int rawSailId = roadSuggestion.Value.SailId;
		if (rawSailId > 10)
		{
			rawSailId -= 10;
		}
		sailNameText.text = Game.Instance.Localizator.GetLoc("vro.app.general.SailName" + (Constants.SailsId)rawSailId, ((Constants.SailsId)rawSailId).ToString());
		sailIcon.sprite = sailCtrl.GetSailSprite((Constants.SailsId)sailId, true);
		if (sailId >= 10)
		{
			sailIcon.color = regulatorIconColorOff;
		}
	}
	/// <summary>
	/// Closing is skipped when no popup is assigned.
	/// </summary>
	private void _ClosePopup()
	{
		if (popup != null)
		{
			popup.Close();
		}
	}
}
