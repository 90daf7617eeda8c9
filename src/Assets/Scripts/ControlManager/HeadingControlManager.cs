/*
 * Keeps a boat's heading and its TWA consistent with the wind at the current coordinates, and
 * pushes the resulting boat action. Whichever angle is set is taken as given, and the other is
 * derived from wind data fetched through the game's wind manager. In auto-TWA mode the TWA is held
 * and the heading follows; otherwise the heading is held and the TWA follows. Wind data may return
 * at once or later through a callback, and the callback drops results for coordinates that have
 * since changed. The m_delayedPush flag carries a push request across that wait, so a push is sent
 * only once the derived angle is known.
 */
using UnityEngine;

public class HeadingControlManager : ControlManager<HeadingControlManager>
{

    //--------------------------------------------------------------------------
    // ENUMERATORS
    //--------------------------------------------------------------------------

    public enum LastPushedActionType
    {
        /// <summary>
        /// None means the angle was set without a push, Heading means a push of an angle was
        /// requested, and AutoTwa means a Setup call changed the auto-TWA mode.
        /// </summary>
        None = 0,
        Heading = 1,
        AutoTwa = 2
    }


    //--------------------------------------------------------------------------
    // FIELDS
    //--------------------------------------------------------------------------

    public LastPushedActionType LastPushedAction;

    /// <summary>
    /// When true, the next wind data result pushes the boat action instead of only invoking the
    /// update event; it is cleared once that push starts.
    /// </summary>
    private bool m_delayedPush;

    /// <summary>
    /// Both angles stay NaN only until OnAwake sets them to zero.
    /// </summary>
    private float m_twa = float.NaN;
    private float m_heading = float.NaN;

    /// <summary>
    /// Cached from the last wind data received, for the read-only wind properties.
    /// </summary>
    private float m_currentWindSpeedKmh;
    private float m_currWindAngleDegrees;


    //--------------------------------------------------------------------------
    // PROPERTIES
    //--------------------------------------------------------------------------

    #region Overrides

    public override Vector2 Coords
    {
        set
        {
            // Unchanged coordinates skip the wind lookup entirely.
            if (m_coords.x != value.x || m_coords.y != value.y)
            {
                m_coords = value;
                // A pending push from earlier coordinates is dropped, since its wind result would
                // now be ignored as stale.
                m_delayedPush = false;

                // In auto-TWA mode the TWA is kept and the heading is recomputed for the new wind;
                // otherwise the reverse.
                if (m_boatAction.autoTwa.Value)
                {
                    _ComputeHeading();
                }
                else
                {
                    _ComputeTwa();
                }
            }
        }
    }

    public float Heading
    {
        get
        {
            return m_heading;
        }

        set
        {
            // Assigning Heading always requests a push, unlike calling SetHeading directly, which
            // defaults to no push.
            SetHeading(value, true);
        }
    }

    public float Twa
    {
        get
        {
            return m_twa;
        }
    }

    public override float Value
    {
        get
        {
            throw new UnityException("Value should not be accessed directly, use Heading or Twa setter instead");
        }
        set
        {
            throw new UnityException("Value should not be accessed directly, use Heading or Twa setter instead");
        }
    }

    #endregion


    //--------------------------------------------------------------------------
    // LIFECYLE METHODS
    //--------------------------------------------------------------------------

    protected override void OnAwake()
    {
        // The type is assigned before base.OnAwake runs; m_boatAction is used only after that
        // call.
        m_type = BoatActionType.heading;

        base.OnAwake();

        m_boatAction.autoTwa = false;
        m_boatAction.value = m_twa = m_heading = 0.0f;
        m_delayedPush = false;
    }


    //--------------------------------------------------------------------------
    // PUBLIC METHODS
    //--------------------------------------------------------------------------

    public bool IsAutoTwaActivated
    {
        get
        {
            // Returns false when there is no boat action or its autoTwa is unset, whereas other
            // members read autoTwa.Value directly.
            return m_boatAction != null && m_boatAction.autoTwa.HasValue && m_boatAction.autoTwa.Value;
        }
    }

    public float WindSpeedKmh
    {
        get
        {
            return m_currentWindSpeedKmh;
        }
    }

    public float WindSpeedKnots
    {
        get
        {
            // One knot is 1.852 km/h, so 18.52 km/h reads as 10 knots.
            return m_currentWindSpeedKmh / 1.852f;
        }
    }

    public float WindAngleDegrees
    {
        get
        {
            return m_currWindAngleDegrees;
        }
    }

    public override void ForcePush()
    {
        // With a push already pending, the wind result will send it, so nothing is sent now.
        if (m_delayedPush) return;

        _Push(true, true);
    }


    //--------------------------------------------------------------------------
    // HEADING / TWA SETTERS
    //--------------------------------------------------------------------------

    public void SetHeading(float angle, bool shouldPush = false)
    {
        angle = MathsUtils.ClampAngle360(angle);

        m_heading = angle;

        // The assignment stores shouldPush in m_delayedPush and branches on it; without a push the
        // action is marked not dirty.
        if (!(m_delayedPush = shouldPush))
        {
            m_boatAction.IsDirty = false;
            LastPushedAction = LastPushedActionType.None;
        }
        else
        {
            LastPushedAction = LastPushedActionType.Heading;
        }

        // The push, if requested, happens when this TWA computation receives wind data.
        _ComputeTwa();
    }

    public void SetTwa(float angle, bool shouldPush = false)
    {
        m_twa = MathsUtils.ClampAngle180(angle);

        if (!(m_delayedPush = shouldPush))
        {
            m_boatAction.IsDirty = false;
            LastPushedAction = LastPushedActionType.None;
        }
        else
        {
            LastPushedAction = LastPushedActionType.Heading;
        }

        _ComputeHeading();
    }

    /// <summary>
    /// Unlike SetHeading and SetTwa, the angle is not normalized here before being stored.
    /// </summary>
    public void Setup(float angle, bool autoTwa, bool isAngleTwa, bool shouldPush = false)
    {
        // The mode is read before _Setup so the comparison uses the state from before this call;
        // an unset value counts as false.
        var wasAutoTwa = m_boatAction.autoTwa.HasValue ? m_boatAction.autoTwa.Value : false;

        _Setup(true, autoTwa, angle);

        if (!(m_delayedPush = shouldPush))
        {
            m_boatAction.IsDirty = false;
            LastPushedAction = LastPushedActionType.None;
        }
        else
        {
            LastPushedAction = wasAutoTwa != autoTwa ? LastPushedActionType.AutoTwa : LastPushedActionType.Heading;
        }
            

        // isAngleTwa picks which angle is the input; the other is derived from the wind.
        if (isAngleTwa)
        {
            m_twa = angle;
            _ComputeHeading();
        }
        else
        {
            m_heading = angle;
            _ComputeTwa();
        }
    }

    public void Setup(float angle, bool autoTwa, Vector2 coords, bool isAngleTwa, bool shouldPush = false)
    {
        var wasAutoTwa = m_boatAction.autoTwa.HasValue ? m_boatAction.autoTwa.Value : false;

        _Setup(coords, true, autoTwa, angle);

        if (!(m_delayedPush = shouldPush))
        {
            m_boatAction.IsDirty = false;
            LastPushedAction = LastPushedActionType.None;
        }
        else
        {
            LastPushedAction = wasAutoTwa != autoTwa ? LastPushedActionType.AutoTwa : LastPushedActionType.Heading;
        }

        if (isAngleTwa)
        {
            m_twa = angle;
            _ComputeHeading();
        }
        else
        {
            m_heading = angle;
            _ComputeTwa();
        }
    }


    //--------------------------------------------------------------------------
    // BUTTONS METHODS
    //--------------------------------------------------------------------------

    public void IncrementHeading()
    {
        IncrementHeading(1.0f);
    }

    public void DecrementHeading()
    {
        IncrementHeading(-1.0f);
    }


    //--------------------------------------------------------------------------
    // TWA AND HEADING
    //--------------------------------------------------------------------------

    public void IncrementHeading(float incValue)
    {
        // Goes through the Heading setter, so every step is normalized and pushed.
        Heading += incValue;
    }

    public void SetAutoTwa(bool value)
    {
        // Setting the current mode again does nothing, so no push is queued.
        if (m_boatAction.autoTwa.Value == value) return;

        m_boatAction.autoTwa = value;
        // A mode change always queues a push, sent when the recomputed angle arrives.
        m_delayedPush = true;

        if (value)
        {
            _ComputeHeading();
        }
        else
        {
            _ComputeTwa();
        }
    }

    public void ToggleAutoTwa()
    {
        ToggleAutoTwa(true);
    }

    public void ToggleAutoTwa(bool shouldPush)
    {
        m_boatAction.autoTwa = !m_boatAction.autoTwa.Value;

        // Without shouldPush the flag is left as it was, so an earlier pending push still goes
        // out.
        if (shouldPush)
        {
            m_delayedPush = true;
        }

        if (m_boatAction.autoTwa.Value)
        {
            _ComputeHeading();
        }
        else
        {
            _ComputeTwa();
        }
    }


    //--------------------------------------------------------------------------
    // UTILS METHODS
    //--------------------------------------------------------------------------

    private void _ComputeTwa()
    {
        _ComputeAngle(true);
    }

    private void _ComputeHeading()
    {
        _ComputeAngle(false);
    }

    private void _ComputeAngle(bool isTwaCalculation)
    {
        var game = Game.Instance;

        IWindManager windManager = game != null ? game.WindsManager : null;

        // With no wind manager no result will ever arrive, so a pending push is cancelled instead
        // of left waiting.
        if (windManager == null)
        {
            Debug.LogErrorFormat(this, "[{0}] Could not find wind manager{1}".ColorTo("ff4000ff"), isTwaCalculation ? "_ComputeTwa" : "_ComputeHeading", m_delayedPush ? ", canceling delayed push" : string.Empty);
            m_delayedPush = false;
            return;
        }
        
        // Latitude is m_coords.y and longitude m_coords.x; a returned value is applied at once,
        // otherwise the matching callback applies it later.
        var data = isTwaCalculation ? Game.Instance.WindsManager.GetWindData(m_coords.y, m_coords.x, windManager.StartDeltaHours, _OnGetWindDataComputeTwa) : Game.Instance.WindsManager.GetWindData(m_coords.y, m_coords.x, windManager.StartDeltaHours, _OnGetWindDataComputeHeading);
   
        if (!data.HasValue) return;

        _OnWindData(data.Value, isTwaCalculation);
    }

    private void _OnGetWindDataComputeTwa(WindData windData, float lat, float lon)
    {
        // Results for coordinates other than the current ones are dropped, as the coordinates
        // changed while the request was pending.
        if (lat != m_coords.y || lon != m_coords.x) return;

        _OnWindData(windData, true);
    }

    private void _OnGetWindDataComputeHeading(WindData windData, float lat, float lon)
    {
        if (lat != m_coords.y || lon != m_coords.x) return;

        _OnWindData(windData, false);
    }

    private void _OnWindData(WindData windData, bool isTwaCalculation)
    {
        m_currentWindSpeedKmh = windData.SpeedKmh;
        m_currWindAngleDegrees = windData.AngleDegree;

        if (isTwaCalculation)
        {
            // The TWA comes from the wind direction and the held heading; the heading branch does
            // the inverse.
            m_twa = SailUtils.GetTWA180(windData.AngleDegree, m_heading);
        }
        else
        {
            m_heading = SailUtils.GetHeading(m_twa, windData.AngleDegree);
        }

        BestVMG bestVMG = BestVMG.Instance;
        if (bestVMG != null) bestVMG.Refresh();

        if (!m_delayedPush)
        {
            // Without a pending push the listeners are only updated, and nothing is sent through
            // _Push.
            m_boatAction.value = m_boatAction.autoTwa.Value ? m_twa : m_heading;
            m_eventUpdate.Invoke(m_boatAction);
        }
        else
        {
            // The flag is cleared before pushing so a later wind result does not push again.
            m_delayedPush = false;
            _Push(true, true);
        }
    }

    protected override bool _Push(bool shouldInvokeUpdate, bool shouldSendToServer)
    {
        // The action value is the TWA in auto-TWA mode and the heading otherwise.
        m_boatAction.value = m_boatAction.autoTwa.Value ? m_twa : m_heading;

        // When shouldSendToServer is false the base push is skipped entirely, so no update is
        // invoked either and false is returned.
        if (shouldSendToServer && base._Push(shouldInvokeUpdate, shouldSendToServer))
        {
            // After a successful base push the waypoints manager is reset.
            _CancelWaypoints();
            return true;
        }
        
        return false;
    }

    private void _CancelWaypoints()
    {
        WaypointsControlManager ctrlMng = WaypointsControlManager.Instance;
        // Setup is called with no arguments, and only when a waypoints manager instance exists.
        if (ctrlMng != null) ctrlMng.Setup();
    }
}
