/*
 * Tracks the boat's stealth window as two nullable millisecond timestamps: stealthMode, the end of
 * active stealth, and nextTS, read back through GetStealthDelayLeft. StealthPurchase starts or
 * extends the window by one day and hands it to SetStealthMode, which Setup also uses.
 * SetStealthMode updates the action quantity and button, and when pushing sends the action through
 * _Push and BoatActionsManager.
 */
using UnityEngine;

public class StealthControlManager : ControlManager<StealthControlManager> {

    [SerializeField] private ToggleScaleWithIcon stealthButton;
    public long? stealthMode;
    public long? nextTS;

    public long GetStealthLeft {
        get {
            if(stealthMode == null) return -1;
            StateInGame currState = Game.Instance.FSM.CurrState as StateInGame;
            // Outside the racing state of a record race, a full day is reported whatever
            // stealthMode holds.
            if(currState != null && currState.RaceInfos.state != StateInRace.racing && currState.RaceInfos.raceType == RaceType.record) {
                return TimeUtils.DaysToSeconds(1);
            }
            // Milliseconds against server seconds; e.g. an end of 90,000,000 ms at server time
            // 86,400 s leaves 3,600 s, and a negative result means expired.
            return stealthMode.Value / 1000 - TimeUtils.UnixTimeStampNowServer;
        }
    }

    public long GetStealthDelayLeft {
        get {
            if(nextTS == null) return -1;
            return nextTS.Value / 1000 - TimeUtils.UnixTimeStampNowServer;
        }
    }

    protected override void OnAwake() {
        // Assigned before base.OnAwake so the type is already set while the base runs.
        m_type = BoatActionType.stealth;
        base.OnAwake();
    }

    public void Setup(long? _stealthMode, long? _nextTS, bool shouldInvokeUpdate = true) {
        // Never pushes, so it only refreshes local state, the button and optionally the update
        // event.
        SetStealthMode(_stealthMode, _nextTS, false, shouldInvokeUpdate);
    }



    public void SetStealthMode(long? _stealthMode, long? _nextTS, bool shouldPush, bool shouldInvokeUpdate = true, bool shouldSendToServer = true) {
        if(m_boatAction == null) {
            Debug.LogError("[StealthControlManager][StealthPurchase] No boat action set".ColorTo("ff4000ff"));
            return;
        }

        stealthMode = _stealthMode;
        nextTS = _nextTS;
        bool stealthOn = GetStealthLeft > 0;
        // A missing or expired window clears the purchase quantity.
        if(!stealthOn)
            m_boatAction.qty = 0;

        if(stealthButton != null) {
            if(stealthOn) {
                stealthButton.SetPhase(TogglePhase.Phase1);
            } else {
                stealthButton.SetPhase(TogglePhase.Idle);
            }
        }
        if(shouldPush)
            _Push(shouldInvokeUpdate, shouldSendToServer);

        if(shouldInvokeUpdate)
            m_eventUpdate.Invoke(m_boatAction);
        if(shouldPush && Singleton<BoatActionsManager>.Instance != null) {
            Singleton<BoatActionsManager>.Instance.PushToServer();
        }
    }

    public void StealthPurchase(bool shouldPush, bool shouldInvokeUpdate = true, bool shouldSendToServer = true) {
        if(m_boatAction == null) {
            Debug.LogError("[StealthControlManager][StealthPurchase] No boat action set".ColorTo("ff4000ff"));
            return;
        }

        StateInGame currState = Game.Instance.FSM.CurrState as StateInGame;
        if(currState == null) {
            Debug.LogError("[StealthControlManager][StealthPurchase] Current FSM's State in not the StateInGame".ColorTo("ff4000ff"));
            return;
        }

        long stealthTs = 0;
        if(stealthMode == null || (stealthMode != null && GetStealthLeft <= 0)) {
            //Push Purchase action.
            long TS = TimeUtils.UnixTimeStampNowServer, raceStartTS = currState.EnterRaceData.StartDateTS;
            // A new window starts at the later of now and race start; e.g. now 1,000 s and start
            // 500 s give 1,000,000 ms, plus one day 87,400,000 ms.
            stealthTs = (raceStartTS > TS ? raceStartTS : TS) * 1000;

            // Reset action boat qty to avoid a first purchase income.
            m_boatAction.qty = 0;
            
        } else {
            // A running window is extended from its current end instead.
            stealthTs = stealthMode.Value;
        }

        stealthTs += TimeUtils.DaysToSeconds(1) * 1000;

        // After the reset above, a first purchase leaves qty at 1.
        m_boatAction.qty++;
        SetStealthMode(stealthTs, nextTS, shouldPush, shouldInvokeUpdate, shouldSendToServer);
    }
}
