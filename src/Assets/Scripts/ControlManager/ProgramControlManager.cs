/*
 * Keeps a time-ordered list of scheduled boat orders. Each order is either a fixed heading or an
 * auto TWA angle, due at a Unix timestamp in seconds. The list is mirrored into the base class's
 * BoatAction value array. ProgData holds one entry, and ProgramControlManager keeps m_progList and
 * m_boatAction.values in step: each edit rewrites the ProgData entry, then either patches the
 * matching value or rebuilds the whole array through _SortProgs. _SortProgs sorts by timestamp and
 * finds the selected entry again by its timestamp. Timestamps pass through _AdjustTimestamp, which
 * moves them into a window that opens MinPredictionOffsetS after the current-or-start time and
 * steps them off any timestamp another entry already holds. Holding a minute button makes Update
 * repeat IncrementMinute at a rising rate.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Value type, so an entry read from a list is a copy: edits below read the entry, change it and
/// store it back at the same index, or the change is lost.
/// </summary>
public struct ProgData
{
    public long TimeStamp;

    /// <summary>
    /// Selects which angle field is meaningful; the constructor and the edit methods leave the
    /// other one NaN.
    /// </summary>
    public bool AutoTwa;
    public float Twa;
    public float Heading;

    public Constants.SailsId PresumedSail;

    public float Lat;
    public float Lon;

    /// <summary>
    /// The angle goes to Twa when autoTwa is set and to Heading otherwise. For example,
    /// ProgData(true, 45f) gives Twa 45 and Heading NaN. The timestamp is the current-or-start time
    /// plus timeStampOffset seconds.
    /// </summary>
    public ProgData(bool autoTwa, float angle, long timeStampOffset = 0)
    {
        AutoTwa = autoTwa;
        Heading = autoTwa ? float.NaN : angle;
        Twa = autoTwa ? angle : float.NaN;
        TimeStamp = RefreshManager.Instance.CurrentOrStartDateTimestampS + timeStampOffset;
        PresumedSail = Constants.SailsId.Jib;
        Lat = float.NaN;
        Lon = float.NaN;
    }

    /// <summary>
    /// Hours from the current-or-start time to this entry. An entry 5400 s ahead gives 1.5, and a
    /// past entry gives a negative value.
    /// </summary>
    public float NumHours
    {
        get
        {
            var diff = TimeStamp - RefreshManager.Instance.CurrentOrStartDateTimestampS;
            return diff / 3600.0f;
        }
    }

    /// <summary>
    /// Needs at least one non-NaN angle and a timestamp between the wall-clock now and 864000 s
    /// after it. It uses TimeUtils.UnixTimeStampNow, not the current-or-start time that the rest of
    /// this code measures from.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (float.IsNaN(Heading) && float.IsNaN(Twa))
            {
                return false;
            }

            long minTS = TimeUtils.UnixTimeStampNow;

            if (TimeStamp < minTS || TimeStamp > minTS + 864000)
            {
                return false;
            }

            return true;
        }
    }

    public string TimeString
    {
        get
        {
            return VRStringUtils.TimestampToTimeString(TimeStamp, false);
        }
    }

    public override string ToString()
    {
        return string.Format("TimeStamp : {0} ({1}), AutoTwa : {2}, Twa : {3}, Heading : {4}", TimeStamp, TimeString, AutoTwa, Twa, Heading);
    }
}

public class ProgramControlManager : SelectableControlManager<ProgramControlManager>
{
    //--------------------------------------------------------------------------
    // FIELDS
    //--------------------------------------------------------------------------
	public const long MinPredictionOffsetS = 600;
	/// <summary>
	/// Step by which a timestamp is moved when it falls outside the window or collides with another
	/// entry; also the size of one minute increment.
	/// </summary>
	public const long DefaultRescheduleOffsetS = 60;
	/// <summary>
	/// Upper bound on entries, enforced by Add and by the coords overload of Setup.
	/// </summary>
	public static int MaxNum = 9;
    /// <summary>
    /// Replaced in Start by a value derived from PredictionManager.MaxPrevTime.
    /// </summary>
    public static long MaxPredictionDurationS = 85800;

    [SerializeField]
    private ButtonScaleOnMouse m_btnWaypoints;

    [SerializeField]
    private ButtonScaleOnMouse m_btnHelp;


    /// <summary>
    /// Parallel to m_boatAction.values; after _SortProgs both have the same order and length.
    /// </summary>
    private List<ProgData> m_progList = new List<ProgData>();


    //--------------------------------------------------------------------------
    // PROPERTIES
    //--------------------------------------------------------------------------
    public List<ProgData> ProgList
    {
        get
        {
            return m_progList;
        }
    }

    public bool IsProgramActivated
    {
        get
        {
            // Reads the base class's Values array, not m_progList.
            return Values != null && Values.Length > 0;
        }
    }

    //Min Plus
    bool onMinutePlusPressed = false;
    /// <summary>
    /// Stores the pressed state of the minute button only; Update polls it every frame and does the
    /// stepping.
    /// </summary>
    public void OnMinutePlusPressed(bool _down)
    {
        onMinutePlusPressed = _down;
    }
    //Min Minus
    bool onMinuteMinusPressed = false;
    public void OnMinuteMinusPressed(bool _down)
    {
        onMinuteMinusPressed = _down;
    }
    /// <summary>
    /// minuteVal collects progress towards the next one-minute step, and minuteAcc is the per-frame
    /// rate, which grows while a button is held.
    /// </summary>
    float minuteVal = 0;
    float minuteAcc = 0;
    /// <summary>
    /// Null when nothing is selected (index -1) or the index is past the end; otherwise a copy of
    /// the entry.
    /// </summary>
    public ProgData? CurrentProg
    {
        get
        {
            if (m_selectionIndex < 0 || m_selectionIndex >= Count) return null;
            return m_progList[m_selectionIndex];
        }
    }

    public ProgData? LastProg
    {
        get
        {
            int count = m_progList.Count;
            if (count == 0) return null;

            return m_progList[count - 1];
        }
    }

    public ProgData? FirstProg
    {
        get
        {
            int count = m_progList.Count;
            if (count == 0) return null;

            return m_progList[0];
        }
    }


    //--------------------------------------------------------------------------
    // LIFECYLE METHODS
    //--------------------------------------------------------------------------
    protected override void OnAwake()
    {
        // Clears the button-hold state before the base class runs its own wake-up.
        m_type = BoatActionType.prog;
        onMinuteMinusPressed = false;
        onMinutePlusPressed = false;
        minuteVal = 0;
        minuteAcc = 0;
        base.OnAwake();
    }

    void Start()
    {
		// With the window opening at current + MinPredictionOffsetS, subtracting that offset here
		// makes the latest allowed timestamp current + MaxPrevTime * kHour. MaxPrevTime is
		// truncated to an int before the multiply.
		MaxPredictionDurationS = (int)PredictionManager.MaxPrevTime * Constants.kHour - MinPredictionOffsetS;
    }

    //--------------------------------------------------------------------------
    // PUBLIC METHODS
    //--------------------------------------------------------------------------
    public void Setup(bool shouldInvokeUpdate = true, params ProgData[] progData)
    {
        // Replaces the whole list. value.heading carries the Twa in auto TWA mode and the Heading
        // otherwise, so one field stores either angle.
        int progDataLength = progData.Length;
        BoatAction.Value[] values = new BoatAction.Value[progDataLength];

        m_progList = new List<ProgData>(progData);

        for (int i = 0; i < progDataLength; i++)
        {
            var p = progData[i];
            var v = new BoatAction.Value()
            {
                autoTwa = p.AutoTwa,
                heading = p.AutoTwa ? p.Twa : p.Heading,
                Timestamp = p.TimeStamp,
                lat = float.NaN,
                lon = float.NaN
            };
            values[i] = v;
        }

        _Setup(shouldInvokeUpdate, null, Mathf.NaN, values);
    }

    public void Setup(Vector2 coords, bool shouldInvokeUpdate = true, params ProgData[] progData)
    {
        // Only the first MaxNum entries become BoatAction values.
        int progDataLength = Mathf.Min(progData.Length, MaxNum);
        BoatAction.Value[] values = new BoatAction.Value[progDataLength];

        m_progList = new List<ProgData>(progData);

        for (int i = 0; i < progDataLength; i++)
        {
            var p = progData[i];
            var v = new BoatAction.Value()
            {
                autoTwa = p.AutoTwa,
                heading = p.AutoTwa ? p.Twa : p.Heading,
                Timestamp = p.TimeStamp,
                lat = float.NaN,
                lon = float.NaN
            };
            values[i] = v;
        }

        _Setup(coords, shouldInvokeUpdate, null, Mathf.NaN, values);
    }

    /// <summary>
    /// The first frame of a hold sets minuteVal to 1, so one step fires at once. After that each
    /// frame adds minuteAcc, which grows by 0.4 * deltaTime per frame. At 60 fps the second step
    /// comes about 17 frames later, and later steps come sooner. Minus wins if both buttons are
    /// held, and releasing both resets the ramp.
    /// </summary>
    void Update()
    {
        if (m_selectionIndex >= 0)
        {
            if (onMinuteMinusPressed || onMinutePlusPressed)
            {
                if (minuteAcc == 0)
                    minuteVal = 1;
                minuteVal += minuteAcc;
                minuteAcc += 0.4f * Time.deltaTime;
            }
            else
            {
                minuteAcc = 0;
                minuteVal = 0;
            }
            if (onMinuteMinusPressed && minuteVal >= 1)
            {
                IncrementMinute(-1);
                minuteVal = 0;
            }
            else if (onMinutePlusPressed && minuteVal >= 1)
            {
                IncrementMinute(1);
                minuteVal = 0;
            }
        }
    }

    /// <summary>
    /// Drops the head entry from both stores. The selection index is lowered by one so it keeps
    /// pointing at the same entry, and a selection at index 0 becomes -1. Nothing is pushed or
    /// invoked here.
    /// </summary>
    public void OnFirstConsumed()
    {
        if (m_progList.Count > 0)
        {
            m_progList.RemoveAt(0);
            if (m_boatAction.values != null) m_boatAction.values = ArrayTools.Pop(m_boatAction.values);
        }

        if (m_selectionIndex > -1) m_selectionIndex--;
    }
	
	public void ToggleAutoTwa(int index)
	{
		// Writes the selection field directly rather than through SelectionIndex as the other
		// index overloads do.
		m_selectionIndex = index;
		ToggleAutoTwa();
	}

    /// <summary>
    /// Flips the mode and clears Twa. The BoatAction value is not patched here; the prediction
    /// refresh and the push follow the changed list entry.
    /// </summary>
    public void ToggleAutoTwa()
    {
        if (!_SanityCheckIndex("ToggleAutoTwa"))
        {
            return;
        }

        var p = m_progList[m_selectionIndex];
        p.AutoTwa = !p.AutoTwa;
        p.Twa = float.NaN;
        m_progList[m_selectionIndex] = p;

        Game.Instance.PredictionManager.Refresh(true);

        _Push(true, true);
    }

	
	public void IncrementMinute(int index, int numMin)
	{
		SelectionIndex = index;
		IncrementMinute(numMin);
	}
	
    public void IncrementMinute(int numMin)
    {
		if (!_SanityCheck("IncrementMinute"))
        {
            return;
		}
		
		// Example: a value at 1000 with numMin -1 gives 940. The step passed to Reschedule has the
		// same sign as the move, so collision steps keep going in the requested direction.
		long newTimestamp = Values[m_selectionIndex].Timestamp + numMin * DefaultRescheduleOffsetS;
		Reschedule(newTimestamp, true, (numMin > 0 ? DefaultRescheduleOffsetS : -60));
    }

	
	public void IncrementHour(int index, int numHours)
	{
		SelectionIndex = index;
		IncrementHour(numHours);
	}
	
    public void IncrementHour(int numHours)
    {
		if (!_SanityCheck("IncrementHour"))
        {
            return;
		}
		
		// Moves by whole hours of Constants.kHour; any collision steps use the minute-sized
		// offset.
		long newTimestamp = Values[m_selectionIndex].Timestamp + numHours * Constants.kHour;
        Reschedule(newTimestamp, true, (numHours > 0 ? DefaultRescheduleOffsetS : -60));
    }
    
    /// <summary>
    /// Runs the full sanity check (shouldCheckTSOnly is false), unlike the increment methods, which
    /// check only the timestamp.
    /// </summary>
    public bool Reschedule(int index, long timestamp, long timeOffsetSecs = 60)
    {
        SelectionIndex = index;
        return Reschedule(timestamp, false, timeOffsetSecs);
    }

    public bool Reschedule(long timestamp, bool shouldCheckTSOnly = false, long timeOffsetSecs = 60)
    {
        if (shouldCheckTSOnly){
            if (!_SanityCheckTimestamp("Reschedule", timestamp)){
                return false;
            }
		} else if (!_SanityCheck("Reschedule", null, timestamp)){
			return false;
		}
		
        long currentOrStartTSSecs = RefreshManager.Instance.CurrentOrStartDateTimestampS;

		// The allowed window is [current-or-start + MinPredictionOffsetS, that +
		// MaxPredictionDurationS].
		long minTSSecs = currentOrStartTSSecs + MinPredictionOffsetS;
		long maxTSSecs = minTSSecs + MaxPredictionDurationS;
		
		
		// Example: current time 10000 gives a minimum of 10600. A request for 10300 with offset
		// -60 has its step flipped to +60 and is raised to 10600.
		_AdjustTimestamp(Values, ref timestamp, m_selectionIndex, minTSSecs, maxTSSecs, 0, timeOffsetSecs);
		
        // If clamping leaves the timestamp where it was, nothing changes and nothing is pushed.
        if (Values[m_selectionIndex].Timestamp == timestamp) return false;

        Values[m_selectionIndex].Timestamp = timestamp;

        var p = m_progList[m_selectionIndex];
        p.TimeStamp = timestamp;

        m_progList[m_selectionIndex] = p;

		// Rebuilding after the time change keeps both stores sorted. The selection follows the
		// entry by its new timestamp, and the sort pushes.
		_SortProgs(true);

		return true;
    }
	
	public bool IncrementHeading(int index, int increment, bool shouldPush, bool shouldInvokeUpdate=true, bool shouldSendToServer = true)
	{
		SelectionIndex = index;
		return IncrementHeading(increment, shouldPush, shouldInvokeUpdate, shouldSendToServer);
	}
	
	/// <summary>
	/// Adds to Heading even in auto TWA mode and clears Twa. Only manual mode patches the
	/// BoatAction value directly; auto TWA mode refreshes the prediction instead. Either way,
	/// shouldPush pushes, and otherwise only the update event fires.
	/// </summary>
	public bool IncrementHeading(int increment, bool shouldPush, bool shouldInvokeUpdate=true, bool shouldSendToServer = true)
	{
		if (!_SanityCheckIndex("IncrementHeading"))
        {
            return false;
		}

		var p = m_progList[m_selectionIndex];
		p.Heading += increment;
		p.Twa = float.NaN;
		m_progList[m_selectionIndex] = p;

        if (!p.AutoTwa)
        {
            m_boatAction.values[m_selectionIndex].heading = p.Heading;
            if (shouldPush)
			{
				_Push(shouldInvokeUpdate, shouldSendToServer);
			}
			else if (shouldInvokeUpdate)
			{
				m_eventUpdate.Invoke(m_boatAction);
			}
			return true;
        } else {
            Game.Instance.PredictionManager.Refresh(true);
			
			if (shouldPush)
			{
				_Push(shouldInvokeUpdate, shouldSendToServer);
			}
			else if (shouldInvokeUpdate)
			{
				m_eventUpdate.Invoke(m_boatAction);
			}
			return true;
		}
	}
	
	/// <summary>
	/// This overload does not forward shouldSendToServer, so a push from here uses the default of
	/// true.
	/// </summary>
	public bool SetHeading(int index, float value, bool shouldPush = false, bool shouldInvokeUpdate=true)
	{
		SelectionIndex = index;
		return SetHeading(value, shouldPush, shouldInvokeUpdate);
	}

    public bool SetHeading(float value, bool shouldPush = false, bool shouldInvokeUpdate = true, bool shouldSendToServer = true)
    {
		if (!_SanityCheckIndex("SetHeading"))
        {
            return false;
		}

		var p = m_progList[m_selectionIndex];
		p.Heading = value;
		p.Twa = float.NaN;
		m_progList[m_selectionIndex] = p;

        if (!p.AutoTwa)
        {
            m_boatAction.values[m_selectionIndex].heading = p.Heading;
            if (shouldPush)
			{
				_Push(shouldInvokeUpdate, shouldSendToServer);
			}
			else if (shouldInvokeUpdate)
			{
				m_eventUpdate.Invoke(m_boatAction);
			}
			return true;
        }
        else
        {
            // Unlike IncrementHeading, auto TWA mode refreshes the prediction only when no update
            // event is requested.
            if (!shouldInvokeUpdate) Game.Instance.PredictionManager.Refresh(true);

            if (shouldPush)
			{
				_Push(shouldInvokeUpdate, shouldSendToServer);
			}
			else if (shouldInvokeUpdate)
			{
				m_eventUpdate.Invoke(m_boatAction);
			}
			
			return true;
        }
    }

    public bool Add(ProgData progData)
    {
		// Refuses a new entry once MaxNum entries exist, logging a warning and returning false.
		if (Count >= MaxNum)
		{
			Debug.LogWarningFormat(this, "[Add] Max prog to add reached ({0})".ColorTo("ffce00ff"), MaxNum);
			return false;
		}
		
        if (!_SanityCheck("Add", null, progData.TimeStamp, false))
        {
            return false;
		}

        var v = new BoatAction.Value()
        {
            autoTwa = progData.AutoTwa,
            heading = progData.AutoTwa ? progData.Twa : progData.Heading,
            lat = float.NaN,
            lon = float.NaN
        };
        // The new value is taken to be appended at the end, which is what newIndex relies on.
        var vals = ArrayTools.PushLast(Values, v);

        int newIndex = vals.Length - 1;

		long currentOrStartTSSecs = RefreshManager.Instance.CurrentOrStartDateTimestampS;
		long minTSSecs = currentOrStartTSSecs + MinPredictionOffsetS;
		long maxTSSecs = minTSSecs + MaxPredictionDurationS;
		
		// With existing entries, the new one goes MinPredictionOffsetS after the previous last
		// value (the latest one, since the list is kept sorted), and progData.TimeStamp is
		// ignored. For a first entry the requested time is used if it lies in (min, max], else
		// min. For example, current 10000 with a request of 10000 gives 10600.
		long defaultTS = (vals.Length > 1 ?
						 vals[vals.Length-2].Timestamp + MinPredictionOffsetS :
						 (progData.TimeStamp > minTSSecs && progData.TimeStamp <= maxTSSecs) ? 
						 progData.TimeStamp : minTSSecs);
		
		long tS = defaultTS;
		
		_AdjustTimestamp(vals, ref tS, newIndex, minTSSecs, minTSSecs + MaxPredictionDurationS, 0, DefaultRescheduleOffsetS);
		long validTS = tS;
		
		vals[newIndex].Timestamp = validTS;
		
		progData.TimeStamp = validTS;

		m_progList.Add(progData);
		
		// For the first entry, any waypoints are cleared through WaypointsControlManager.Setup and
		// the map display, if tagged MapDisplay, is centred on the boat.
		if (vals.Length == 1)
		{
			_CancelWaypoints();
            GameObject goMapGrid =  GameObject.FindGameObjectWithTag("MapDisplay");
            MapDisplayGrid mapGrid = goMapGrid != null ? goMapGrid.GetComponent<MapDisplayGrid>() : null;
            if (mapGrid != null) mapGrid.CenterOnPlayerBoat();
        }

        // Sets the values without an event, because the sort right after fires the combined event
        // and ForcePushAndSendToServer sends the result.
        Set(newIndex, vals, SelectableEventInvokeType.None);
        _SortProgs(true);
        
		ForcePushAndSendToServer();
        
		return true;
    }

    public override bool Remove()
    {
        if (!_SanityCheck("Remove"))
        {
            return false;
        }

        // The new selection stays at the same index, or moves to the previous one if the last
        // entry was removed, or becomes -1 if the list is now empty. For example, removing index 2
        // of 3 selects 1.
        int newIndex = m_selectionIndex;

        var values = m_boatAction.values != null ? ArrayTools.RemoveAt(m_boatAction.values, newIndex) : null;
        m_progList.RemoveAt(newIndex);

        SetValues(values, false, true);

        bool firstEmpty = Count == 0;

        int tmpIndex = firstEmpty ? -1 : newIndex >= Count ? --newIndex : newIndex;

        SetIndex(tmpIndex, false);
        m_eventSelectionAndUpdateChange.Invoke(m_selectionIndex, m_boatAction);

        // With no entries left, heading control is told to push a plain heading.
        if (firstEmpty)
        {
            _FallbackHeading();
        }

		ForcePushAndSendToServer();

		return true;
    }

    /// <summary>
    /// First brings an out-of-window timestamp back inside, flipping the step's sign so it points
    /// into the window. Then, if another entry (excluding excludeIndex) already holds that second,
    /// it moves one step and recurses, for at most 1140 levels. Because the move is in whole steps,
    /// the result can land past the bound: 10310 with min 10600 and step 60 ends at 10610.
    /// </summary>
    private void _AdjustTimestamp(BoatAction.Value[] values, ref long timestamp, int excludeIndex, long minTSSecs, long maxTSSecs, int iteration = 0, long timeOffsetSecs = 60)
    {
        if (iteration >= 1140)
        {
            Debug.LogWarningFormat(this, "[_AdjustTimestamp] Too many iteration on timestamp adjust ({0})".ColorTo("ffce00ff"), iteration);
            return;
        }

        if (timestamp < minTSSecs && timeOffsetSecs < 0)
        {
            timeOffsetSecs = -timeOffsetSecs;
        }

        while (timestamp < minTSSecs)
        {
            timestamp += timeOffsetSecs;
        }

        if (timestamp >= maxTSSecs && timeOffsetSecs > 0)
        {
            timeOffsetSecs = -timeOffsetSecs;
        }

        while (timestamp > maxTSSecs)
        {
            timestamp += timeOffsetSecs;
        }

        int valLen = values.Length;
        for (int i = 0; i < valLen; i++)
        {
            if (i == excludeIndex)
                continue;

            if (values[i].Timestamp == timestamp)
            {
                timestamp += timeOffsetSecs;
                // A collision step can leave the window; the recursive call brings it back with
                // the reversed step.
                _AdjustTimestamp(values, ref timestamp, excludeIndex, minTSSecs, maxTSSecs, ++iteration, timeOffsetSecs);
                break;
            }
        }
    }

    private void _CancelWaypoints()
    {
        WaypointsControlManager ctrlMng = WaypointsControlManager.Instance;
        if (ctrlMng != null) ctrlMng.Setup();
    }

    private void _FallbackHeading()
    {
        HeadingControlManager heading = HeadingControlManager.Instance;
        if (heading != null)
        {
            heading.LastPushedAction = HeadingControlManager.LastPushedActionType.Heading;
            heading.ForcePush();
        }
    }

    protected override void _UpdateActiveStatus()
    {
        // Active means at least one BoatAction value exists, whatever m_progList holds.
        m_isActive = m_boatAction.values != null && m_boatAction.values.Length > 0;

        bool isRaceNotStarted = false;
        if (Game.Instance != null && Game.Instance.FSM != null && Game.Instance.FSM.CurrState != null) {
            // In a record race that has not reached the racing state, the waypoints button stays
            // disabled even with no program.
            if(Game.Instance.FSM.CurrState.RaceInfos.raceType == RaceType.record && Game.Instance.FSM.CurrState.RaceInfos.state < StateInRace.racing){
                isRaceNotStarted = true;
            }
        }
        if (m_btnWaypoints != null)
        {
            m_btnWaypoints.IsEnabled = !(m_isActive || isRaceNotStarted);
        }
        // The help button is updated only when the waypoint manager exists and has no waypoints.
        if (WaypointsControlManager.Instance != null && WaypointsControlManager.Instance.Count <= 0)
        {
            if (m_btnHelp != null)
            {
                m_btnHelp.IsEnabled = !m_isActive;
            }
        }
		
		if (m_activeToggle != null)
		{
			m_activeToggle.SetPhase(m_isActive ? TogglePhase.Checked : TogglePhase.Unchecked);
        }
    }

    private void _SortProgs(bool shouldPush, bool shouldInvokeUpdate = true, bool shouldSendToServer = true)
    {
        // The selected entry is remembered by its timestamp, which _AdjustTimestamp keeps distinct
        // between entries. With no selection the value is 0, which normally matches nothing and
        // leaves the index at -1.
        long currentTS = m_selectionIndex > -1 ? m_progList[m_selectionIndex].TimeStamp : 0;

        m_progList.Sort((p1, p2) => { return (int)(p1.TimeStamp - p2.TimeStamp); });

        int progListCount = m_progList.Count;
        BoatAction.Value[] values = new BoatAction.Value[progListCount];

        int newIndex = -1;

        for (int i = 0; i < progListCount; i++)
        {
            var p = m_progList[i];
            var v = new BoatAction.Value()
            {
                autoTwa = p.AutoTwa,
                heading = p.AutoTwa ? p.Twa : p.Heading,
                Timestamp = p.TimeStamp,
                lat = float.NaN,
                lon = float.NaN
            };
            values[i] = v;
            // Equal timestamps would let the later match win.
            if (p.TimeStamp == currentTS)
            {
                newIndex = i;
            }
        }

        SetValues(values, false, true);
        SetIndex(newIndex, false);

        if (shouldPush)
        {
            // Pushes without its own update event, since the single combined selection-and-update
            // event below reports the new index and values together.
            _Push(false, shouldSendToServer);
        }

        if (shouldInvokeUpdate)
        {
            m_eventSelectionAndUpdateChange.Invoke(m_selectionIndex, m_boatAction);
        }
    }
}
