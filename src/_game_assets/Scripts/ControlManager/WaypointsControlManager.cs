/*
 * Keeps the boat's waypoint list as BoatAction values, capped at MaxNum, each carrying coordinates
 * plus an idx numbered from a local counter that resumes from the current boat state. Waypoints
 * come in through Setup (Vector3 lists whose z holds idx) or Add, and change through MoveTo,
 * Remove and OnFirstConsumed. Setup, moving the first waypoint, adding the first one and removing
 * the last one all call _UpdateHeading, which aims HeadingControlManager from the player toward
 * the first waypoint. Adding the first waypoint also empties the program. _UpdateActiveStatus
 * counts the manager as active whenever any waypoint exists and switches the compass, program and
 * help buttons to match.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaypointsControlManager : SelectableControlManager<WaypointsControlManager>
{
    /// <summary>
    /// Setup truncates to this cap and Add refuses beyond it; being static and writable, it is
    /// shared by every instance.
    /// </summary>
    public static int MaxNum = 9;
    [SerializeField] private ButtonScaleOnMouse m_btnProg;
    [SerializeField] private ButtonScaleOnMouse m_btnHelp;
    [SerializeField] private WaypointsDisplay wpDisplay;
    /// <summary>
    /// Next idx to hand to a locally created waypoint. It is overwritten in OnAwake and advanced by
    /// one for each idx assigned here.
    /// </summary>
    [SerializeField] private int nextIndexWP = 1;

    public int NextIndexWP { get { return nextIndexWP; } }

    #region OVERRIDE

    // FROM ANOTHER SCRIPT(ex:RaceFSMManager)
    public List<Vector3> Waypoints
    {
        get
        {
            // z carries the waypoint idx, which Setup reads back into idx. Null Values yield an
            // empty list.
            List<Vector3> _waypoints = new List<Vector3>();
            BoatAction.Value[] _values = Values;
            int _count = _values != null ? _values.Length : 0;
            for (int i = 0; i < _count; i++)
            {
                _waypoints.Add(new Vector3(_values[i].ToCoords().x, _values[i].ToCoords().y, _values[i].idx));
            }
            return _waypoints;
        }
    }

    protected override void OnAwake()
    {
        m_type = BoatActionType.wp;

        Game _game = Game.Instance;
        FSM _fsm = _game != null ? _game.FSM : null;
        if (_fsm != null)
        {
            StateInGame _stateInGame = _fsm.GetState<StateInGame>();
            if (_stateInGame != null && _stateInGame.EnterRaceData != null && _stateInGame.EnterRaceData.CurrentBoatState != null)
            {
                // Local numbering continues from the boat state's next waypoint index instead of
                // restarting at 1.
                nextIndexWP = _stateInGame.EnterRaceData.CurrentBoatState.boatState.nextWpIdx;
            }
        }

        base.OnAwake();
    }
    #endregion

    /// <summary>
    /// Out-of-range indexes, including any index when Values is null, give null. For example, with
    /// 3 values index 3 returns null.
    /// </summary>
    public Vector2? GetCoords(int index)
    {
        int _count = Values != null ? Values.Length : 0;
        if (index >= _count || index < 0)
        {
            return null;
        }
        return Values[index].ToCoords();
    }

    public bool HasWaypoints { get { return Values != null && Values.Length > 0; } }
    public Vector2? FirstWaypoint { get { return GetCoords(0); } }

    #region OVERRIDE
    public override void SetIndex(int value, bool shouldInvokeUpdate)
    {
        // The previous selection is kept so the display is only refreshed when the selection
        // really changes.
        int _tmpSelectedIdx = m_selectionIndex;
        base.SetIndex(value, shouldInvokeUpdate);

        if (wpDisplay != null && _tmpSelectedIdx != m_selectionIndex)
        {
            wpDisplay.Refresh(true);
        }
    }

    public void Setup(bool shouldInvokeUpdate = true, params Vector3[] waypoints)
    {
        // Input longer than MaxNum is cut; with 12 waypoints only the first 9 are kept.
        int _length = Mathf.Min(waypoints.Length, MaxNum);
        BoatAction.Value[] _wpValues = new BoatAction.Value[_length];
        for (int i = 0; i < _length; i++)
        {
            Vector3 _v = waypoints[i];
            BoatAction.Value _wpValue = new BoatAction.Value()
            {
                autoTwa = null,
                heading = float.NaN,
                ts = -1,
                lat = _v.y,
                lon = _v.x,
                idx = (int)_v.z //FROM ANOTHER SCRIPT(ex:RaceFSMManager)
            };

            //ADD FROM CLIENT ONLY
            if (_wpValue.idx <= 0) //CREATION LOCAL NE VIENT DE PAS Y AVOIR DE IDX INITIALES DEFINIES
            {
                // With nextIndexWP at 4 and two inputs whose z is 0, they get idx 4 and 5 and the
                // counter ends at 6. Inputs with a positive z keep it and leave the counter alone.
                _wpValue.idx = nextIndexWP;
                nextIndexWP = (int)_wpValue.idx + 1;
            }
            _wpValues[i] = _wpValue;
        }

        _Setup(shouldInvokeUpdate, null, float.NaN, _wpValues);

        wpDisplay.Refresh(false);
        _UpdateHeading(false);
    }
    #endregion

    /// <summary>
    /// Same conversion as the other Setup; only the extra coords argument passed to _Setup differs.
    /// </summary>
    public void Setup(Vector2 coords, bool shouldInvokeUpdate = true, params Vector3[] waypoints)
    {
        int _length = Mathf.Min(waypoints.Length, MaxNum);
        BoatAction.Value[] _wpValues = new BoatAction.Value[_length];
        for (int i = 0; i < _length; i++)
        {
            Vector3 _v = waypoints[i];
            BoatAction.Value _wpValue = new BoatAction.Value()
            {
                autoTwa = null,
                heading = float.NaN,
                ts = -1,
                lat = _v.y,
                lon = _v.x,
                idx = (int)_v.z //FROM ANOTHER SCRIPT(ex:RaceFSMManager)
            };

            //ADD FROM CLIENT ONLY
            if (_wpValue.idx <= 0) //CREATION LOCAL NE VIENT DE PAS Y AVOIR DE IDX INITIALES DEFINIES
            {
                _wpValue.idx = nextIndexWP;
                nextIndexWP = (int)_wpValue.idx + 1;
            }
            _wpValues[i] = _wpValue;
        }

        _Setup(coords, shouldInvokeUpdate, null, float.NaN, _wpValues);

        wpDisplay.Refresh(false);
        _UpdateHeading(false);
    }

    // FROM PlayerManager(BoatInputVector3) || CompassController(UpdateArrow)
    public bool MoveTo(int index, Vector2 coords, bool shouldSendToServer = true)
    {
        // The selection is set first so the other overload edits that entry.
        SelectionIndex = index;
        return MoveTo(coords, shouldSendToServer);
    }
    public bool MoveTo(Vector2 coords, bool shouldSendToServer = true)
    {
        // A failed sanity check changes nothing and returns false.
        if (!_SanityCheck("MoveTo", coords))
        {
            return false;
        }

        // Coordinates use y as latitude and x as longitude, as in Setup and Add.
        Values[m_selectionIndex].lat = coords.y;
        Values[m_selectionIndex].lon = coords.x;

        // Only the first waypoint drives the heading, so moving any other one leaves it alone.
        if (m_selectionIndex == 0)
        {
            _UpdateHeading(false);
        }

        _Push(true, shouldSendToServer);
        return true;
    }

    #region OVERRIDE
    public override bool Remove()
    {
        if (!_SanityCheck("Remove"))
        {
            return false;
        }

        int _tmpIndex = m_selectionIndex;
        BoatAction.Value[] _values = m_boatAction.values != null ? ArrayTools.RemoveRange(m_boatAction.values, _tmpIndex, m_boatAction.values.Length - 1) : null;
        SetValues(_values, false, true);
        // The selection is clamped to the shortened list. Removing index 2 of 3 leaves 2 entries
        // and moves the selection to 1. Removing index 0 keeps 0, which now points at the next
        // waypoint.
        if (Count > 0)
        {
            if (_tmpIndex >= Count)
            {
                _tmpIndex = Count - 1;
            }
        }
        else
        {
            // With no waypoints left the selection becomes -1 and the heading is force-pushed. The
            // heading value itself is not reset, because there is no first waypoint to aim at.
            _tmpIndex = -1;
            _UpdateHeading(true);

            if (Game.Instance != null && Game.Instance.PredictionManager != null)
            {
                Game.Instance.PredictionManager.Refresh(true);
            }
        }
        SetIndex(_tmpIndex, false);
        // SetIndex ran without invoking, so the combined selection and update event is raised once
        // here.
        m_eventSelectionAndUpdateChange.Invoke(m_selectionIndex, m_boatAction);

        wpDisplay.Refresh(false);

        return true;
    }

    public bool Add(Vector2 coords)
    {
        // A full list rejects the add before any sanity check or counter change.
        if (Count >= MaxNum)
        {
            Debug.LogWarningFormat(this, StringExtension.ColorTo("[Add] Max waypoints to add reached ({0})", "ffce00ff"), MaxNum);
            return false;
        }

        if (!_SanityCheck("Add", coords, null, false))
        {
            return false;
        }

        BoatAction.Value _newValue = new BoatAction.Value()
        {
            autoTwa = null,
            heading = float.NaN,
            ts = -1,
            lat = coords.y,
            lon = coords.x,
            idx = nextIndexWP
        };
        // The counter only advances after the checks pass, so rejected adds consume no idx.
        nextIndexWP++;

        if (m_boatAction.values == null)
        {
            // A null list becomes an empty array so PushLast always has an array to extend.
            m_boatAction.values = new BoatAction.Value[0];
        }

        BoatAction.Value[] _values = ArrayTools.PushLast(m_boatAction.values, _newValue);
        // The new waypoint, at the end, becomes the selection.
        Set(_values.Length - 1, _values, SelectableEventInvokeType.Both);

        // The first waypoint now sets the heading, and any running program is cleared.
        if (_values.Length == 1)
        {
            _UpdateHeading(false);
            _CancelProg();
        }

        return true;
    }
    #endregion

    public void OnFirstConsumed()
    {
        if (m_boatAction.values == null || m_boatAction.values.Length == 0)
        {
            return;
        }
        if (m_boatAction.values != null)
        {
            m_boatAction.values = ArrayTools.Pop(m_boatAction.values);
        }
        if (m_selectionIndex > -1)
        {
            // The selection drops by one, so a selection of 0 becomes -1.
            m_selectionIndex--;
        }
    }

    #region UTILS
    /// <summary>
    /// Computes the angle from the player's coordinates to the first waypoint and passes it to
    /// HeadingControlManager. When that changes the heading, it clears the aground problem flag and
    /// its message. shouldPush then forces a heading push even when no waypoint exists.
    /// </summary>
    private void _UpdateHeading(bool shouldPush)
    {
        HeadingControlManager _headingControlManager = Singleton<HeadingControlManager>.Instance;
        if (_headingControlManager == null)
        {
            return;
        }

        float _newValue = float.NaN;
        Vector2? _firstWaypointCoords = GetCoords(0);
        PlayerMe _me = Game.Instance.PlayersManager.Me;
        if (_firstWaypointCoords != null && _me != null)
        {
            _newValue = SailUtils.GetAngleOrthoDegrees(_me.Coords, (Vector2)_firstWaypointCoords);

            bool headingChanged = (_headingControlManager.Heading != _newValue);
            _headingControlManager.Setup(_newValue, false, false, false);

            if (headingChanged)
            {
                ActionMessages _actionMessages = Singleton<ActionMessages>.Instance;
                if (_actionMessages != null && _actionMessages.ContainsActionType("raceInfoProblemAground"))
                {
                    _RemoveProblemFlags(RaceProblem.aground);
                    _actionMessages.RemoveActionTypes("raceInfoProblemAground");
                }
            }
        }
        if (shouldPush)
        {
            _headingControlManager.LastPushedAction = HeadingControlManager.LastPushedActionType.Heading;
            _headingControlManager.ForcePush();
        }
    }

    /// <summary>
    /// Replaces the program with an empty ProgData array.
    /// </summary>
    private void _CancelProg()
    {
        ProgramControlManager _programControlManager = Singleton<ProgramControlManager>.Instance;
        if (_programControlManager == null)
        {
            return;
        }
        _programControlManager.Setup(true, new ProgData[0]);
    }
    #endregion

    #region OVERRIDE
    protected override void _UpdateActiveStatus()
    {
        m_isActive = m_boatAction.values != null && m_boatAction.values.Length > 0;

        bool forbidActiveToggle = false;
        // Record races that have not reached the racing state forbid enabling the program button.
        if (Game.Instance != null && Game.Instance.FSM != null
            && Game.Instance.FSM.CurrState != null
            && Game.Instance.FSM.CurrState.RaceInfos.raceType == RaceType.record
            && Game.Instance.FSM.CurrState.RaceInfos.state < StateInRace.racing)
        {
            forbidActiveToggle = true;
        }

        CompassController _compassController = Singleton<CompassController>.Instance;
        if (_compassController != null)
        {
            // The compass is disabled while any waypoint exists.
            _compassController.IsEnabled = !m_isActive;
        }
        
        if (m_activeToggle != null)
        {
            m_activeToggle.SetPhase(m_isActive ? TogglePhase.ON : TogglePhase.OFF);
        }

        if (m_btnProg != null)
        {
            // The program button is enabled only with no waypoints and no record-race restriction.
            m_btnProg.IsEnabled = !(m_isActive || forbidActiveToggle);
        }

        // The help button is only updated while the program is empty; otherwise it keeps its
        // current state.
        if (Singleton<ProgramControlManager>.Instance != null
            && Singleton<ProgramControlManager>.Instance.Count <= 0
            && m_btnHelp != null
        )
        {
            m_btnHelp.IsEnabled = !m_isActive;
        }
    }
    #endregion
}
