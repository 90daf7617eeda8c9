/*
 * Drives a vertical scrolling list of forecast-time elements that snaps to the element nearest a
 * fixed selection line, then applies that element as the current wind forecast. Drag callbacks
 * hand off to ScrollRect inertia, and Update waits for the velocity to drop. SetTarget then picks
 * the closest element, Update lerps the list onto it, and _OnMagnetStop commits the selection or
 * opens the meteo purchase popup for unavailable elements. A weather-preview end timestamp per
 * race and leg is kept as JSON in PlayerPrefs; outside racing, or while it is still valid,
 * SetMeteoSystem unlocks the labels. Forecasts requested while disabled are stored and applied a
 * frame after enabling.
 */
using System;
using System.Collections.Generic;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.UI;

public class WindsListController : Singleton<WindsListController>
{
    [SerializeField]
    private RectTransform m_listRectTransform;
    
    [SerializeField]
    private ScrollRect m_scrollRect;


    /// <summary>
    /// Needs at least one element: OnAwake takes the first element's LayoutElement height as the
    /// step used for all spacing.
    /// </summary>
    [SerializeField]
    private List<WindsListElement> m_windsEltContainers = new List<WindsListElement>();
    private WindsListElement m_nextSelectedElt;
    /// <summary>
    /// Element for PrevisionTime.Min, used as the fallback whenever snapping would land on Off.
    /// </summary>
    private WindsListElement m_h0Elt;

    [SerializeField]
    private Constants.PrevisionTime m_currentTimeSelection;

    //Canvas group
    [SerializeField]
    private WindsDisplay m_windDisplay;

    [SerializeField]
    private Image windScrollShadow;
    private CanvasGroup m_canvasGroup;

    //Magnetism
    private float m_inertiaThreshold;
    private float m_magnetThreshold;
    private float m_magnetLerpMultiplier;
    /// <summary>
    /// NaN means no snap is in progress; while it is NaN, Update does nothing after the inertia
    /// check.
    /// </summary>
    private float m_targetY = float.NaN;
    /// <summary>
    /// Distance from the list's top edge to the selection line, in list units.
    /// </summary>
    private float m_selectionPosY;
    private float m_eltStep;

    //States
    private bool m_isOnInertia;
    /// <summary>
    /// Off means nothing is pending; ForcePrevision sets this while the list is inactive.
    /// </summary>
    private Constants.PrevisionTime m_pushedPrevisionTime = Constants.PrevisionTime.Off;

    // Meteo Popup Switch
    private bool isMeteoSystemActive;
    [SerializeField]
    private MeteoSystemControlManager meteoPurchasePopup;
    private StateInGame stateInGame;
    /// <summary>
    /// One key per race and leg, for example race "abc", leg 2 gives "abc_2". It stays null until
    /// OnEnable has found a StateInGame with EnterRaceData.
    /// </summary>
    private string EndTimestampKey
    {
        get
        {
            if(stateInGame != null && stateInGame.EnterRaceData != null)
            {
                return $"{stateInGame.EnterRaceData.RaceId}_{stateInGame.EnterRaceData.LegNum}";
            }
            return null;
        }
    }
    /// <summary>
    /// The getter reparses the stored JSON on every access and keeps only entries that parse as
    /// long and lie after the current server time. Expired or unparsable entries are therefore
    /// dropped the next time the setter writes the map back. The setter overwrites the whole stored
    /// string.
    /// </summary>
    private Dictionary<string, long> windTimestamps
    {
        get
        {

            Dictionary<string, long> finalResult = new Dictionary<string, long>();

            string windStamps = PlayerPrefs.GetString(WindPlayerPrefKeys.EndTimestampsKey);
            if (!string.IsNullOrEmpty(windStamps))
            {
                if (MiniJSON.Json.Deserialize(windStamps) is Dictionary<string, object> mapValues)
                {
                    long value;
                    foreach (var item in mapValues)
                    {
                        value = 0;
                        // After now ?
                        if (long.TryParse(item.Value.ToString(), out value) && value > TimeUtils.UnixTimeStampNowServer)
                        {
                            // Update or add
                            if (finalResult.ContainsKey(item.Key))
                            {
                                finalResult[item.Key] = value;
                            }
                            else
                            {
                                finalResult.Add(item.Key, value);
                            }
                        }
                    }
                }
            }

            return finalResult;
        }
        set
        {
            // serialize to json
            string windStamps =  MiniJSON.Json.Serialize(value);

            // store on playerPref
            PlayerPrefs.SetString(WindPlayerPrefKeys.EndTimestampsKey, windStamps);
        }
    }

    /// <summary>
    /// -1 means not loaded yet. The getter sets 0 before the lookup, so a missing key caches 0 (no
    /// preview) and is not read again.
    /// </summary>
    private long _localMeteoSystemTimeStamp = -1;
    private long localMeteoSystemTimeStamp
    {
        get
        {
            // Already loaded
            if (_localMeteoSystemTimeStamp >= 0)
            {
                return _localMeteoSystemTimeStamp;
            }
            // First load of system Timestamp ?
            _localMeteoSystemTimeStamp = 0;
            Dictionary<string, long> endTimestamps = windTimestamps;
            if (endTimestamps != null && EndTimestampKey !=null)
            {
                // try to retrieve timestamp
                if (endTimestamps.ContainsKey(EndTimestampKey))
                {
                    _localMeteoSystemTimeStamp = endTimestamps[EndTimestampKey];
                }
            }
            return _localMeteoSystemTimeStamp;
        }
        set
        {
            // Retrieve old dictionary
            Dictionary<string, long> endTimestamps = windTimestamps;
            // This read-modify-write does nothing, and leaves the cache unchanged, while the key
            // is null.
            if (EndTimestampKey != null)
            {
                if (endTimestamps == null)
                {
                    endTimestamps = new Dictionary<string, long>();
                }

                // Update or add
                if (endTimestamps.ContainsKey(EndTimestampKey))
                {
                    endTimestamps[EndTimestampKey] = value;
                }
                else
                {
                    endTimestamps.Add(EndTimestampKey, value);
                }

                _localMeteoSystemTimeStamp = value;
                windTimestamps = endTimestamps;
            }
        }
    }

    private bool isMeteoSystemTimeStampValid
    {
        get
        {
            // Valid only while the stored end lies in the future, so the 0 used for "none" is
            // never valid.
            return localMeteoSystemTimeStamp > TimeUtils.UnixTimeStampNowServer;
        }
    }

    private bool windPreview;

    public Constants.PrevisionTime PrevisionTimeSelection
    {
        get { return m_currentTimeSelection; }
        // m_currentTimeSelection changes only when the snap completes in _OnMagnetStop, so the
        // Refresh calls below run while the old selection is still current.
        set
        {
            m_isOnInertia = false;

            m_scrollRect.StopMovement();
            SetTarget(GetWindsListElementByPrevision(value));

            m_windDisplay.Refresh();
            if (Singleton<WindStreamDisplay>.Instance != null && Singleton<WindStreamDisplay>.Instance.gameObject.activeSelf)
            {
                Singleton<WindStreamDisplay>.Instance.Refresh();
            }
        }
    }

    protected override void OnAwake()
    {
        // Example: a preferred height of 40 gives an inertia threshold of 40 units per second, a
        // lerp multiplier of 20 and a selection line at 60.
        float eltStep = m_windsEltContainers[0].GetComponent<LayoutElement>().preferredHeight;
        m_eltStep = eltStep;
        m_inertiaThreshold = m_eltStep;
        m_magnetThreshold = 2f;
        m_magnetLerpMultiplier = m_eltStep / 2;
        m_selectionPosY = m_eltStep * 0.5f + m_eltStep; //Add -h8 elt

        PrevisionTimeSelection = Constants.PrevisionTime.Min;
        m_canvasGroup = GetComponent<CanvasGroup>();

        m_h0Elt = m_windsEltContainers.Find(i => i.PrevisionTime == Constants.PrevisionTime.Min);

        // Must follow the CanvasGroup lookup, because SetMeteoSystem writes its alpha.
        SetMeteoSystem(true);
    }

    /// <summary>
    /// Runs after Awake and the first OnEnable, so UpdateLabel(false) here is applied after the
    /// labels set by SetMeteoSystem there. OnEnable has also started its own pushed-prevision
    /// coroutine.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        RefreshLabels();
        yield return _ApplyPushedPrevision();
    }

    private void OnEnable()
    {
        // Outside racing, each enable writes a fresh preview end timestamp and flags windPreview.
        // While racing, a stored timestamp that is still valid re-unlocks the labels.
        windPreview = false;
        StartCoroutine(_ApplyPushedPrevision());

        // Checking preview status
        Game g = Game.Instance;
        if (g == null)
        {
            return;
        }
        FSM fsm = g.FSM;
        if (fsm == null)
        {
            return;
        }

        // Must come before the timestamp accessors below, because EndTimestampKey reads
        // stateInGame.
        stateInGame = fsm.CurrState as StateInGame;

        if (stateInGame != null && stateInGame.EnterRaceData != null)
        {
            if (stateInGame.EnterRaceData.CurrentBoatState.boatState.state != StateInRace.racing)
            {
                PurchaseMeteoSystem();
                windPreview = true;

            }
            else if (isMeteoSystemTimeStampValid)
            {
                SetMeteoSystem(true);
            }
        }
    }

    private void Update()
    {
        // If in race check if start, so cancel local preview
        if (isMeteoSystemActive && windPreview)
        {
            if (stateInGame != null && stateInGame.EnterRaceData != null)
            {
                if (stateInGame.EnterRaceData.CurrentBoatState.boatState.state == StateInRace.racing)
                {
                    localMeteoSystemTimeStamp = 0;
                    windPreview = false;
                }
            }
        }
        if (m_isOnInertia)
        {
            // Inertia ends once the vertical speed falls below one element height per second;
            // SetTarget(0, null) then picks the nearest element.
            if (Mathf.Abs(m_scrollRect.velocity.y) < m_inertiaThreshold)
            {
                m_scrollRect.StopMovement();
                m_isOnInertia = false;
                SetTarget(0, null);
            }
        }

        if (float.IsNaN(m_targetY))
            return;

        // Within 2 units the list jumps exactly onto the target and commits. Otherwise it lerps
        // with factor deltaTime × step/2; for example, a step of 40 at 60 fps closes about a third
        // of the remaining distance per frame.
        if (Mathf.Abs(m_listRectTransform.anchoredPosition.y - m_targetY) < m_magnetThreshold)
        {
            m_listRectTransform.anchoredPosition = new Vector2(m_listRectTransform.anchoredPosition.x, m_targetY);
            _OnMagnetStop();
        }
        else
        {
            m_listRectTransform.anchoredPosition = Vector2.Lerp(m_listRectTransform.anchoredPosition, new Vector2(m_listRectTransform.anchoredPosition.x, m_targetY), Time.deltaTime * m_magnetLerpMultiplier);
        }
    }

    public void RefreshLabels()
    {
        foreach (var elt in m_windsEltContainers)
        {
            elt.UpdateLabel(false);
        }
    }

    public void OnScroll()
    {
    }

    /// <summary>
    /// Cancels snapping and inertia so Update does not fight a manual drag.
    /// </summary>
    public void OnStartDrag()
    {
        m_scrollRect.StopMovement();
        m_isOnInertia = false;
        m_targetY = float.NaN;
    }

    /// <summary>
    /// On release the ScrollRect's inertia takes over; Update picks a target once it slows.
    /// </summary>
    public void OnEndDrag()
    {
        m_isOnInertia = true;

        m_targetY = float.NaN;
    }

    public void SetTarget(ButtonScaleOnMouse btn)
    {
        if (btn == null)
            return;
        var elt = btn.GetComponent<WindsListElement>();
        if (elt == null)
            return;

        SetTarget(elt);
    }

    public void SetTarget(WindsListElement elt)
    {
        SetTarget(0, elt);
    }

    public void SetTarget(float offset = 0, WindsListElement forcedElt = null)
    {
        float targetY = float.NaN;
        //Value + ScrolloffseT

        if (forcedElt == null || !m_windsEltContainers.Contains(forcedElt))
        {
            float containerPos = m_listRectTransform.anchoredPosition.y + offset + m_selectionPosY;
            float diff = float.MaxValue;
            float myPos = float.NaN;

            WindsListElement prevSelectedElt = m_nextSelectedElt;
            foreach (var elt in m_windsEltContainers)
            {
                float diffAbs = Mathf.Abs((myPos = elt.GetComponent<RectTransform>().anchoredPosition.y) + containerPos);
                if (diffAbs < diff)
                {
                    diff = diffAbs;
                    targetY = -myPos;
                    m_nextSelectedElt = elt;
                }
            }

            // If the previous selection was later than Now and the nearest element is Off, Min is
            // chosen instead, so scrolling past the top from a forecast lands on Min.
            if (prevSelectedElt.PrevisionTime > Constants.PrevisionTime.Now && m_nextSelectedElt.PrevisionTime == Constants.PrevisionTime.Off)
            {
                m_nextSelectedElt = m_h0Elt;

                //Recompute diff nd pos
                diff = Mathf.Abs((myPos = m_nextSelectedElt.GetComponent<RectTransform>().anchoredPosition.y) + containerPos);
                targetY = -myPos;
            }
        }
        else //Forced element
        {
            // Forcing Off while Off is already selected selects Min instead.
            if (m_currentTimeSelection == Constants.PrevisionTime.Off && forcedElt.PrevisionTime == Constants.PrevisionTime.Off)
            {
                forcedElt = m_h0Elt;
            }

            m_nextSelectedElt = forcedElt;
            targetY = - forcedElt.GetComponent<RectTransform>().anchoredPosition.y;
        }

        m_targetY = targetY - m_selectionPosY;

        _UpdateSelectionColor();
    }


    public WindsListElement GetWindsListElementByPrevision(Constants.PrevisionTime prevTime)
    {
        foreach (var elt in m_windsEltContainers)
        {
            if(elt.PrevisionTime == prevTime)
            {
                return elt;
            }
        }
        return null;
    }


    public bool ForcePrevision(float deltaTimeHours)
    {
        return ForcePrevision(Constants.GetClosestPrevTimeClamped(deltaTimeHours));
    }

    /// <summary>
    /// Returns false only when no element has that time. While the list is inactive, the time is
    /// stored, true is returned, and it is applied after enabling.
    /// </summary>
    public bool ForcePrevision(Constants.PrevisionTime prevTime)
    {
        var elt= GetWindsListElementByPrevision(prevTime);
        if(elt == null)
        {
            return false;
        }

        if(!isActiveAndEnabled)
        {
            m_pushedPrevisionTime = prevTime;
            return true;
        }

        SetTarget(elt);
        return true;
    }

    // Activate Winds Preview
    public void PurchaseMeteoSystem()
    {
        // Set End
        localMeteoSystemTimeStamp = TimeUtils.UnixTimeStampNowServer + Game.ServerSettings.windPreviewDurationInSeconds;

        SetMeteoSystem(true);
    }

    public void SetMeteoSystem(bool active)
    {
        // Checking preview status
        Game g = Game.Instance;
        FSM fsm = g != null ? g.FSM : null;
        State state = fsm != null ? fsm.CurrState : null;
        // With no current state, the race counts as having no free weather hours.
        int freeHours = state != null ? state.RaceInfos.freeWeatherHours : 0;

        // Alpha and raycast blocking change only when the race has no free weather hours;
        // otherwise only the labels change. Inactive dims the list to 0.5 and lets the shadow
        // catch raycasts.
        if (active)
        {
            if(freeHours == 0)
            {
                // Full alpha
                m_canvasGroup.alpha = 1f;
                windScrollShadow.raycastTarget = false;
            }

            foreach (var elt in m_windsEltContainers)
            {
                elt.UpdateLabel(true);
            }
        }
        else
        {
            if (freeHours == 0)
            {
                m_canvasGroup.alpha = 0.5f;
                windScrollShadow.raycastTarget = true;
            }
            foreach (var elt in m_windsEltContainers)
            {
                elt.UpdateLabel();
            }
        }

        isMeteoSystemActive = active;

        // Re-snaps to the current target so the selection is re-evaluated under the new mode.
        SetTarget(m_nextSelectedElt);
    }

    /// <summary>
    /// Call when meteo is going to be updated, no more potential changes, UNSAFE IF mouse is pressed.
    /// </summary>
    private void _OnMagnetStop()
    {
        // m_targetY is not cleared here, so Update retries the commit every frame until Game
        // exists.
        if(Game.Instance == null)
        {
            return;
        }

        if (m_nextSelectedElt != null)
        {
            m_targetY = float.NaN;
            m_scrollRect.StopMovement();

            // For an unavailable element the selection stays unchanged and the purchase popup
            // opens; since m_targetY is already NaN, the list rests there.
            if (m_nextSelectedElt.available)
            {
                m_currentTimeSelection = m_nextSelectedElt.PrevisionTime;

                if (Singleton<WindStreamDisplay>.Instance != null)
                {
                    if(m_currentTimeSelection == Constants.PrevisionTime.Off)
                    {
                        Singleton<WindStreamDisplay>.Instance.gameObject.SetActive(false);
                        
                    }
                    else
                    {
                        Singleton<WindStreamDisplay>.Instance.gameObject.SetActive(true);
                    }
                }

                m_windDisplay.Refresh();

                if (Game.Instance.AnalyticsManager != null)
                {
                    Game.Instance.AnalyticsManager.RaceWeather((int)m_currentTimeSelection);
                }

                if (Singleton<WindStreamDisplay>.Instance != null)
                {
                    Singleton<WindStreamDisplay>.Instance.Refresh();
                }

                meteoPurchasePopup.Close();
            }
            else
            {
                meteoPurchasePopup.Open();
            }
        }
    }

    private System.Collections.IEnumerator _ApplyPushedPrevision()
    {
        // Waits one frame, then applies only a pushed time whose integer value lies from Now to
        // H168, and resets it to Off afterwards.
        yield return null;
        if ((int)m_pushedPrevisionTime >= (int)Constants.PrevisionTime.Now && (int)m_pushedPrevisionTime <= (int)Constants.PrevisionTime.H168)
        {
            ForcePrevision(m_pushedPrevisionTime);
            m_pushedPrevisionTime = Constants.PrevisionTime.Off;
        }
    }

    private void _UpdateSelectionColor()
    {
        foreach (var i in m_windsEltContainers)
        {
            if (i == null)
            {
                continue;
            }
            // Marks the snap target, not the committed m_currentTimeSelection, so highlighting
            // moves before the forecast is applied.
            i.IsSelected = i == m_nextSelectedElt;
        }
    }

}
