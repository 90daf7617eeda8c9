using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base of the boat-action controls (heading, sail, programs, waypoints, stealth): holds the control's boat action,
/// fires its update event and queues the action in the BoatActionsManager when pushed
/// </summary>
public abstract class ControlManager<T> : Singleton<T> where T : Singleton<T>
{
    [SerializeField] protected BoatActionEvent m_eventUpdate;

    protected BoatActionType m_type;
    protected BoatAction m_boatAction;
    protected Vector2 m_coords;

    public BoatAction BoatAction
    {
        get { return m_boatAction; }
    }

    public BoatAction.Value[] Values
    {
        get { return m_boatAction.values; }
    }

    public bool IsDirty
    {
        get { return m_boatAction != null && m_boatAction.IsDirty; }
    }

    public virtual Vector2 Coords
    {
        get { return m_coords; }
        set { m_coords = value; }
    }

    public virtual float Value
    {
        get { return m_boatAction.value; }
        set
        {
            m_boatAction.value = value;
            _Push(true, true);
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        m_boatAction = new BoatAction(m_type) { values = new BoatAction.Value[0] };
        if (m_eventUpdate == null)
            m_eventUpdate = new BoatActionEvent();
    }

    #region Setup (from the server, nothing sent)

    public virtual void SetupCoords(Vector2 coords, bool shouldInvokeUpdate = false)
    {
        Coords = coords;
        if (shouldInvokeUpdate)
            m_eventUpdate.Invoke(m_boatAction);
    }

    protected virtual void _Setup(bool shouldInvokeUpdate = true, bool? autoTwa = null, float value = float.NaN, params BoatAction.Value[] values)
    {
        if (autoTwa.HasValue)
            m_boatAction.autoTwa = autoTwa;
        if (!float.IsNaN(value))
            m_boatAction.value = value;
        m_boatAction.values = values ?? new BoatAction.Value[0];
        m_boatAction.IsDirty = false;
        if (shouldInvokeUpdate)
            m_eventUpdate.Invoke(m_boatAction);
    }

    protected virtual void _Setup(Vector2 coords, bool shouldInvokeUpdate = true, bool? autoTwa = null, float value = float.NaN, params BoatAction.Value[] values)
    {
        m_coords = coords;
        _Setup(shouldInvokeUpdate, autoTwa, value, values);
    }

    #endregion

    #region Push (to the server)

    public virtual void SetValues(BoatAction.Value[] value, bool shouldInvokeUpdate = true, bool shouldSendToServer = true)
    {
        m_boatAction.values = value ?? new BoatAction.Value[0];
        _Push(shouldInvokeUpdate, shouldSendToServer);
    }

    public virtual void ForcePush()
    {
        _Push(true, true);
    }

    public void ForcePushAndSendToServer()
    {
        ForcePush();
        BoatActionsManager boatActionsManager = Singleton<BoatActionsManager>.Instance;
        if (boatActionsManager != null)
            boatActionsManager.PushToServer(true);
    }

    public void ResetQty()
    {
        m_boatAction.qty = 0;
    }

    /// <summary>
    /// Stamps the action and queues it for the server; returns whether it was queued
    /// </summary>
    protected virtual bool _Push(bool shouldInvokeUpdate, bool shouldSendToServer)
    {
        bool isQueued = false;
        if (shouldSendToServer)
        {
            BoatActionsManager boatActionsManager = Singleton<BoatActionsManager>.Instance;
            if (boatActionsManager != null && boatActionsManager.IsActive)
            {
                m_boatAction.ts = TimeUtils.UnixTimeStampNowMinuteCeil * 1000;
                m_boatAction.IsDirty = true;
                boatActionsManager.AddAction(m_boatAction);
                isQueued = true;
            }
            else
            {
                Debug.LogWarningFormat(this, "[{0}] Boat actions are not active, {1} action not sent".ColorTo("ffce00ff"), GetType().Name, m_type);
            }
        }

        if (shouldInvokeUpdate)
            m_eventUpdate.Invoke(m_boatAction);
        return isQueued;
    }

    /// <summary>
    /// Clears the given race problems (aground, bad sail...) once the player has acted on them
    /// </summary>
    protected void _RemoveProblemFlags(params RaceProblem[] problems)
    {
        Game game = Game.Instance;
        StateInGame state = game != null && game.FSM != null ? game.FSM.CurrState as StateInGame : null;
        if (state == null || state.RaceInfos == null || problems == null)
            return;
        for (int i = 0; i < problems.Length; i++)
        {
            if (state.RaceInfos.problem == problems[i])
                state.RaceInfos.problem = RaceProblem.none;
        }
    }

    #endregion

    #region Listeners

    /// <summary>
    /// A listener added while the control holds a value gets it at once: a view shown again shows what changed while it was hidden
    /// </summary>
    public void AddUpdateListener(UnityAction<BoatAction> listener)
    {
        if (listener == null)
            return;
        m_eventUpdate.AddListener(listener);
        if (m_boatAction != null && !float.IsNaN(m_boatAction.value))
            listener(m_boatAction);
    }

    public void RemoveUpdateListener(UnityAction<BoatAction> listener)
    {
        if (listener != null)
            m_eventUpdate.RemoveListener(listener);
    }

    public virtual void RemoveAllListeners()
    {
        m_eventUpdate.RemoveAllListeners();
    }

    #endregion
}
