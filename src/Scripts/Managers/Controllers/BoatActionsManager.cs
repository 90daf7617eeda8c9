using System.Collections.Generic;
using GameSparks.Core;
using Services.GameSparks;
using UnityEngine;

/// <summary>
/// Queues the boat actions pushed by the controls and sends them together to the server (Game_AddBoatAction)
/// </summary>
public class BoatActionsManager : Singleton<BoatActionsManager>
{
    [SerializeField] private float m_sendDelayS = 3f;   // queued actions wait this long for others before being sent

    // Last pushed action of each type (the controls' own instances)
    private Dictionary<BoatActionType, BoatAction> m_pendingActions = new Dictionary<BoatActionType, BoatAction>();
    private List<BoatAction> m_sentActions;
    private float m_lastAddTime;
    private bool m_shouldRefreshAfterSend;

    public bool IsActive { get; set; } = true;

    public bool IsDirty
    {
        get { return m_pendingActions.Count > 0 || m_sentActions != null; }
    }

    public bool IsSailActionDirty
    {
        get { return m_pendingActions.ContainsKey(BoatActionType.sail); }
    }

    public void AddAction(BoatAction boatAction)
    {
        if (boatAction == null || boatAction.type == BoatActionType.none)
            return;
        m_pendingActions[boatAction.type] = boatAction;
        m_lastAddTime = Time.time;
    }

    void Update()
    {
        if (IsActive && m_pendingActions.Count > 0 && m_sentActions == null && Time.time - m_lastAddTime >= m_sendDelayS)
            PushToServer();
    }

    /// <summary>
    /// Sends the queued actions now
    /// </summary>
    public void PushToServer(bool shouldForce = false)
    {
        if ((!IsActive && !shouldForce) || m_pendingActions.Count == 0 || m_sentActions != null)
            return;

        StateInGame state = Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null;
        if (state == null || state.EnterRaceData == null)
        {
            Debug.LogWarning("[BoatActionsManager][PushToServer] Not in a race, actions not sent".ColorTo("ffce00ff"));
            return;
        }

        List<GSData> actionsData = new List<GSData>();
        m_sentActions = new List<BoatAction>();
        foreach (BoatAction boatAction in m_pendingActions.Values)
        {
            actionsData.AddRange(_ToServerFormat(boatAction));
            m_sentActions.Add(boatAction.Copy());
        }
        m_pendingActions.Clear();

        GSRequestData data = new GSRequestData()
            .AddNumber("race_id", state.EnterRaceData.RaceId)
            .AddNumber("leg_num", state.EnterRaceData.LegNum)
            .AddNumber("ts", TimeUtils.UnixTimeStampNowServer * 1000)
            .AddObjectList("actions", actionsData);

        if (RequestSendBoatAction.Call(_OnActionsSent, data, _OnActionsError, _OnActionsError) == null)
            _OnActionsError(null);
    }

    /// <summary>
    /// Sends what is pending at once (leaving the race, losing focus), then optionally refreshes the boat state and its actions
    /// </summary>
    public void ForceServerUpdate(bool shouldRefreshActionList = true)
    {
        m_shouldRefreshAfterSend |= shouldRefreshActionList;
        if (m_pendingActions.Count == 0 && m_sentActions == null)
        {
            _RefreshActionList();
            return;
        }
        PushToServer(true);
    }

    private void _OnActionsSent(ResponseSendBoatAction response)
    {
        if (response == null || !response.IsValid)
        {
            _OnActionsError(response);
            return;
        }
        List<BoatAction> sentActions = m_sentActions;
        m_sentActions = null;
        int count = sentActions != null ? sentActions.Count : 0;
        for (int i = 0; i < count; i++)
        {
            // Still dirty if pushed again since
            BoatAction live = _GetControlAction(sentActions[i].type);
            if (live != null && live.ts == sentActions[i].ts && !m_pendingActions.ContainsKey(live.type))
                live.IsDirty = false;
        }
        if (m_pendingActions.Count > 0)
            PushToServer(true);
        else
            _RefreshActionList();
    }

    private void _OnActionsError(ResponseSendBoatAction response)
    {
        Debug.LogWarningFormat("[BoatActionsManager] Boat actions not sent{0}, queued again".ColorTo("ffce00ff"), response != null ? " : " + response.ErrorMessage : string.Empty);
        List<BoatAction> sentActions = m_sentActions;
        m_sentActions = null;
        int count = sentActions != null ? sentActions.Count : 0;
        for (int i = 0; i < count; i++)
        {
            BoatAction live = _GetControlAction(sentActions[i].type);
            if (live != null && live.IsDirty && !m_pendingActions.ContainsKey(live.type))
                m_pendingActions[live.type] = live;
        }
        m_lastAddTime = Time.time;
    }

    private void _RefreshActionList()
    {
        if (!m_shouldRefreshAfterSend)
            return;
        m_shouldRefreshAfterSend = false;
        RefreshManager refreshManager = Singleton<RefreshManager>.Instance;
        if (refreshManager != null)
            refreshManager.CallBoatStateRefresh("BoatActionsManager.ForceServerUpdate(1)");
    }

    private static BoatAction _GetControlAction(BoatActionType type)
    {
        switch (type)
        {
            case BoatActionType.heading: return HeadingControlManager.Instance != null ? HeadingControlManager.Instance.BoatAction : null;
            case BoatActionType.sail: return SailControlManager.Instance != null ? SailControlManager.Instance.BoatAction : null;
            case BoatActionType.wp: return WaypointsControlManager.Instance != null ? WaypointsControlManager.Instance.BoatAction : null;
            case BoatActionType.prog: return ProgramControlManager.Instance != null ? ProgramControlManager.Instance.BoatAction : null;
            case BoatActionType.stealth: return StealthControlManager.Instance != null ? StealthControlManager.Instance.BoatAction : null;
        }
        return null;
    }

    /// <summary>
    /// The actions in the shape the server gives them back (BoatActionServerFormat): { _id : { action, ts }, ... },
    /// a program being one heading action a step; waypoints or programs cleared are sent with no position or step
    /// </summary>
    private static List<GSData> _ToServerFormat(BoatAction boatAction)
    {
        List<GSData> actions = new List<GSData>();
        switch (boatAction.type)
        {
            case BoatActionType.heading:
                actions.Add(_NewAction(BoatActionType.heading, boatAction.ts)
                    .AddNumber("deg", boatAction.value).AddBoolean("autoTwa", boatAction.autoTwa.HasValue && boatAction.autoTwa.Value).AddBoolean("isProg", false));
                break;
            case BoatActionType.prog:
                int numProgs = boatAction.values != null ? boatAction.values.Length : 0;
                for (int i = 0; i < numProgs; i++)
                {
                    BoatAction.Value prog = boatAction.values[i];
                    actions.Add(_NewAction(BoatActionType.heading, prog.ts)
                        .AddNumber("deg", prog.heading).AddBoolean("autoTwa", prog.autoTwa.HasValue && prog.autoTwa.Value).AddBoolean("isProg", true));
                }
                // No step left: the programs are cleared
                if (numProgs == 0)
                    actions.Add(_NewAction(BoatActionType.prog, boatAction.ts));
                break;
            case BoatActionType.sail:
                actions.Add(_NewAction(BoatActionType.sail, boatAction.ts).AddNumber("sail_id", (int)boatAction.value).AddNumber("qty", boatAction.qty));
                break;
            case BoatActionType.stealth:
                actions.Add(_NewAction(BoatActionType.stealth, boatAction.ts).AddNumber("qty", boatAction.qty));
                break;
            case BoatActionType.wp:
                List<GSData> positions = new List<GSData>();
                int numWaypoints = boatAction.values != null ? boatAction.values.Length : 0;
                for (int i = 0; i < numWaypoints; i++)
                {
                    BoatAction.Value waypoint = boatAction.values[i];
                    positions.Add(new GSRequestData().AddNumber("lat", waypoint.lat).AddNumber("lon", waypoint.lon).AddNumber("idx", waypoint.idx));
                }
                actions.Add(_NewAction(BoatActionType.wp, boatAction.ts).AddObjectList("pos", positions));
                break;
        }
        return actions;
    }

    private static GSRequestData _NewAction(BoatActionType type, long tsMS)
    {
        GSRequestData id = new GSRequestData().AddString("action", type.ToString()).AddNumber("ts", tsMS);
        return new GSRequestData().AddObject("_id", id);
    }
}
