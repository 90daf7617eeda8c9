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
            actionsData.Add(_ToServerFormat(boatAction));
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
    /// { type, value, autoTwa, qty, values : [{ lat, lon, idx, heading, autoTwa, ts }] }
    /// </summary>
    private static GSData _ToServerFormat(BoatAction boatAction)
    {
        GSRequestData data = new GSRequestData().AddString("type", boatAction.type.ToString());
        switch (boatAction.type)
        {
            case BoatActionType.heading:
                data.AddNumber("value", boatAction.value).AddBoolean("autoTwa", boatAction.autoTwa.HasValue && boatAction.autoTwa.Value);
                break;
            case BoatActionType.sail:
                data.AddNumber("value", (int)boatAction.value).AddNumber("qty", boatAction.qty);
                break;
            case BoatActionType.stealth:
                data.AddNumber("qty", boatAction.qty);
                break;
            case BoatActionType.wp:
            case BoatActionType.prog:
                List<GSData> values = new List<GSData>();
                int length = boatAction.values != null ? boatAction.values.Length : 0;
                for (int i = 0; i < length; i++)
                {
                    BoatAction.Value v = boatAction.values[i];
                    GSRequestData valueData = new GSRequestData();
                    if (boatAction.type == BoatActionType.wp)
                        valueData.AddNumber("lat", v.lat).AddNumber("lon", v.lon).AddNumber("idx", v.idx);
                    else
                        valueData.AddNumber("heading", v.heading).AddBoolean("autoTwa", v.autoTwa.HasValue && v.autoTwa.Value).AddNumber("ts", v.ts);
                    values.Add(valueData);
                }
                data.AddObjectList("values", values);
                break;
        }
        return data;
    }
}
