using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main game state machine: holds the states by name and runs the current one.
/// </summary>
public class FSM : MonoBehaviour
{
  private readonly Dictionary<string, State> m_states = new Dictionary<string, State>();

  // State change pushed for the next frame
  private string m_pushedStateName;
  private object m_pushedStateArg;

  // True while the current state ends, in a change under way
  private bool m_isEnding;

  /// <summary>
  /// Called on each change with the previous and the new state (before the new one begins)
  /// </summary>
  public Action<State, State> SignalOnStateChanged;

  public State CurrState { get; private set; }
  public State PrevState { get; private set; }

  /// <summary>
  /// True once the states are added
  /// </summary>
  public bool IsInitialized
  {
    get { return m_states.Count > 0; }
  }

  public void AddState(State state)
  {
    if (state == null) return;

    state.FSM = this;
    m_states[state.Name] = state;
  }

  public T GetState<T>() where T : State
  {
    foreach (State state in m_states.Values)
    {
      if (state is T) return (T)state;
    }
    return null;
  }

  /// <summary>
  /// Leave the current state (End) and enter the named one (Begin with arg), even when it is the current one.
  /// push: the change is pushed to the next frame, out of the running callbacks (the last pushed one wins).
  /// A change asked while the current state ends waits as a pushed one: the change under way completes and replaces it,
  /// so that one change is made at a time and each state begun is ended.
  /// </summary>
  public bool ChangeState(string name, object arg = null, bool push = false)
  {
    if (string.IsNullOrEmpty(name) || !m_states.ContainsKey(name))
    {
      Debug.LogErrorFormat("[FSM] Unknown state {0}".ColorTo("ff4000ff"), name);
      return false;
    }

    if (push || m_isEnding)
    {
      m_pushedStateName = name;
      m_pushedStateArg = arg;
      return true;
    }

    State prev = CurrState;
    State next = m_states[name];
    if (prev != null)
    {
      m_isEnding = true;
      try { prev.End(); }
      finally { m_isEnding = false; }
    }

    m_pushedStateName = null;
    m_pushedStateArg = null;

    PrevState = prev;
    CurrState = next;
    Debug.LogFormat("[FSM] {0} -> {1}".ColorTo("7a92ffff"), prev != null ? prev.Name : "none", name);

    if (SignalOnStateChanged != null) SignalOnStateChanged(prev, next);

    next.Begin(arg);
    return true;
  }

  /// <summary>
  /// Go to the given state, or to the fallback state of the current one
  /// </summary>
  public bool FallbackState(object arg = null, string stateName = null)
  {
    if (string.IsNullOrEmpty(stateName))
    {
      stateName = (CurrState != null) ? CurrState.FallbackState() : null;
    }
    return ChangeState(stateName, arg);
  }

  void Update()
  {
    if (m_pushedStateName != null) ChangeState(m_pushedStateName, m_pushedStateArg);

    if (CurrState != null) CurrState.Update();
  }
}
