using UnityEngine;

// Base of the states that lead into a race (entering it, preparing the boat):
// holds the race's EnterRaceData and leaves to the race loading, or back to the fallback state
public abstract class StatePreRace : State
{
    protected EnterRaceData m_raceData;
    protected bool m_hasBegun = false;     // began with proper race data

    protected StatePreRace(string name) : base(name)
    {
    }

    public EnterRaceData EnterRaceData
    {
        get { return m_raceData; }
        set { m_raceData = value; }
    }

    public override RaceLegInfos RaceInfos
    {
        get { return m_raceData != null ? m_raceData.RaceInfos : null; }
        set { m_raceData.RaceInfos = value; }
    }

    // arg: the race's EnterRaceData
    public override void Begin(object arg = null)
    {
        m_raceData = arg as EnterRaceData;
        m_hasBegun = m_raceData != null && m_raceData.RaceInfos != null;
        if (!m_hasBegun)
        {
            Exit(false, "[StatePreRace] No race data to begin with");
        }
    }

    public override void End()
    {
        m_hasBegun = false;

        if (EnterRaceScreen.Instance != null && EnterRaceScreen.Instance.IsShown)
        {
            EnterRaceScreen.Instance.Hide();
        }

        base.End();
    }

    // Leaves the race entry without entering: back to the fallback state
    public void Exit()
    {
        Exit(false);
    }

    // Leaves the state: to the race loading on success, else to the fallback state
    public virtual void Exit(bool success, string errorLog = null, string overrideFallbackState = null)
    {
        if (success)
        {
            FSM.ChangeState("StateInGameLoading", m_raceData);
            return;
        }

        if (!string.IsNullOrEmpty(errorLog))
        {
            Debug.LogError(errorLog.ColorTo("ff4000ff"));
        }
        FSM.ChangeState(string.IsNullOrEmpty(overrideFallbackState) ? FallbackState() : overrideFallbackState);
    }

    // Leaves the state forgetting the boat state and leg infos, so the next entry loads them again
    protected void ExitAndSetAll(bool success, string errorLog = null)
    {
        if (!success && m_raceData != null)
        {
            m_raceData.CurrentBoatState = null;
            m_raceData.LegInfos = null;
        }
        Exit(success, errorLog);
    }

    // Back to the fallback state, without error
    public void Fallback()
    {
        Exit(false);
    }

    protected void ChangeState(string stateName, object arg = null)
    {
        FSM.ChangeState(stateName, arg);
    }
}
