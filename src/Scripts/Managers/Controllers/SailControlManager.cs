/*
 * Manages the boat's sail choice and a timed auto-sail mode on top of a generic boat-action
 * control. The stored action value holds a plain sail id below 10, and any value of 10 or more
 * reads as auto-sail. While auto is on, the concrete sail is cached in m_currentAutoSailId and
 * picked by GetBestSail from wind data and VPP boat speeds. Setup, IncrementAutoSails and the
 * Value setter all funnel into SetSail, which normalises the id, writes the stored value,
 * refreshes the sail button and clears the bad-sail race problem. UpdateAutoSailTimer binds a
 * TimeCounter to the player's auto-sail end timestamp so that its end triggers
 * DeactivateAutoSailsOnClient.
 */
using DevToDev.Analytics;
using GameSparks.Core;
using System;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SailControlManager : ControlManager<SailControlManager> {

    /// <summary>
    /// Plain record of a quantity, an optional auto-sail end timestamp in seconds and a timestamp
    /// rounded up to the minute.
    /// </summary>
    public class LastAutoSailCancel {
        public int Qty;
        public long? AutoSailEndTimestampS;
        public long TSMinuteCeil;
    }

    /// <summary>
    /// Icons chosen by GetSailSprite; white or coloured variants per sail, AutoSailIcon for auto
    /// ids and NoSail for None or any unlisted id.
    /// </summary>
    public Sprite NoSail;
    public Sprite JibIconWhite, JibIconColored;
    public Sprite SpiIconWhite, SpiIconColored;
    public Sprite StaySailIconWhite, StaySailIconColored;
    public Sprite LightJibIconWhite, LightJibIconColored;
    public Sprite Code0IconWhite, Code0IconColored;
    public Sprite HeavyGnkIconWhite, HeavyGnkIconColored;
    public Sprite LightGnkIconWhite, LightGnkIconColored;
    public Sprite AutoSailIcon;
    [SerializeField] ToggleScaleWithIcon m_BtnSail;
    [SerializeField] Image m_BtnSailIcon;
    [SerializeField] Text m_BtnSailLabel;

    [SerializeField] ToggleScaleWithIcon m_BtnAutoSail;
    [SerializeField] Text m_BtnSailAutoLabel;

    /// <summary>
    /// Concrete sail used while auto-sail is on; None means not chosen yet, and the getters below
    /// fill it lazily from GetBestSail.
    /// </summary>
    private Constants.SailsId m_currentAutoSailId;

    public TimeCounter AutoSailCounter { get; private set; }

    /// <summary>
    /// Reading this has side effects: in auto mode it computes and caches the best owned sail if
    /// none is cached, and outside auto mode it resets the cache to None.
    /// </summary>
    public Constants.SailsId AutoSailId {
        get {
            if(SailId == Constants.SailsId.Auto) {
                if(m_currentAutoSailId == Constants.SailsId.None)
                    m_currentAutoSailId = GetBestSail(true);
            } else
                m_currentAutoSailId = Constants.SailsId.None;
            return m_currentAutoSailId;
        }
    }
    /// <summary>
    /// Collapses every stored value of 10 or more to Auto, so a stored 13 reads as Auto. Setting
    /// goes through the Value override and therefore pushes.
    /// </summary>
    public Constants.SailsId SailId {
        get {
            int value = (int)m_boatAction.value;
            if(value >= 10)
                return Constants.SailsId.Auto;
            return (Constants.SailsId)value;
        }
        set { Value = (int)value; }
    }
    /// <summary>
    /// Same lazy pick as AutoSailId while in auto, but outside auto it returns the plain sail
    /// without clearing the cache.
    /// </summary>
    public Constants.SailsId SailIdNoAuto {
        get {
            Constants.SailsId sailId = SailId;
            if(sailId == Constants.SailsId.Auto) {
                if(m_currentAutoSailId == Constants.SailsId.None)
                    m_currentAutoSailId = GetBestSail(true);
                return m_currentAutoSailId;
            }
            return sailId;
        }
    }
    /// <summary>
    /// Packs auto mode and its sail into one id as 10 plus the sail, e.g. auto with sail 3 gives
    /// 13; SetSail unpacks such ids by subtracting 10.
    /// </summary>
    public Constants.SailsId RawSailId {
        get {
            Constants.SailsId sailId = SailId;
            if(sailId == Constants.SailsId.Auto)
                return (Constants.SailsId)(AutoSailId + 10);
            return sailId;
        }
    }
    /// <summary>
    /// Any assignment is routed to SetSail with pushing enabled; the float is truncated to an int
    /// first. SetSail writes base.Value so it does not re-enter this setter.
    /// </summary>
    public override float Value {
        get { return base.Value; }
        set { SetSail("SailControlManager.Value(1)", (Constants.SailsId)(int)value, true); }
    }

    public bool IsAutoSailActivated { 
        get { return SailId == Constants.SailsId.Auto; }
    }

    protected override void OnAwake() {
        m_type = BoatActionType.sail;
        // The counter must exist before any timer update, since UpdateAutoSailTimer uses it
        // unguarded.
        AutoSailCounter = gameObject.GetOrAddComponent<TimeCounter>();
        base.OnAwake();
    }
    
    /// <summary>
    /// A qty of -1 or less keeps the current quantity. The stack-trace text gets a marker appended
    /// only when it is non-empty.
    /// </summary>
    public void Setup(int qty, string stackTrace, Constants.SailsId sailId, bool shouldInvokeUpdate = true) {
        if(qty > -1) {
            m_boatAction.qty = qty;
        }
        // Compares against the raw stored value: a stored 10 with sailId 12 counts as different
        // and goes to SetSail, which decodes 12 into auto with sail 2. Equal auto values re-run
        // SetSail(Auto) to re-pick the best sail; equal plain sails only resync the timer and
        // optionally raise the update event.
        if(sailId == (Constants.SailsId)(int)base.Value) {
            if(sailId >= Constants.SailsId.Auto) {
                if(!string.IsNullOrEmpty(stackTrace)) {
                    stackTrace = string.Format("{0}>SailControlManager.Setup(1)", stackTrace);
                }
                SetSail(stackTrace, Constants.SailsId.Auto, false, shouldInvokeUpdate);
            } else {
                UpdateAutoSailTimer(false);
                if(shouldInvokeUpdate)
                    m_eventUpdate.Invoke(m_boatAction);
            }
        } else {
            if(!string.IsNullOrEmpty(stackTrace)) {
                stackTrace = string.Format("{0}>SailControlManager.Setup(2)", stackTrace);
            }
            SetSail(stackTrace, sailId, false, shouldInvokeUpdate);
        }
    }

    /// <summary>
    /// Same flow as the other overload, but stores the given coordinates first.
    /// </summary>
    public void Setup(int qty, string stackTrace, Vector2 coords, Constants.SailsId sailId, bool shouldInvokeUpdate = true) {
        if(qty > -1) {
            m_boatAction.qty = qty;
        }
        m_coords = coords;
        if(sailId == (Constants.SailsId)(int)base.Value) {
            if(sailId >= Constants.SailsId.Auto) {
                if(!string.IsNullOrEmpty(stackTrace)) {
                    stackTrace = string.Format("{0}>SailControlManager.Setup(1)", stackTrace);
                }
                SetSail(stackTrace, Constants.SailsId.Auto, false, shouldInvokeUpdate);
            } else {
                UpdateAutoSailTimer(false);
                if(shouldInvokeUpdate)
                    m_eventUpdate.Invoke(m_boatAction);
            }
        } else {
            if(!string.IsNullOrEmpty(stackTrace)) {
                stackTrace = string.Format("{0}>SailControlManager.Setup(2)", stackTrace);
            }
            SetSail(stackTrace, sailId, false, shouldInvokeUpdate);
        }
    }

    /// <summary>
    /// Adds one auto-sail duration, starting a fresh run when the previous one has lapsed, then
    /// pushes; a fresh activation is also sent to the server.
    /// </summary>
    public void IncrementAutoSails() {
        const string STACK_TRACE = "SailControlManager.IncrementAutoSails(1)";
        PlayerMe me = Game.Instance.PlayersManager.Me;
        StateInGame currState = Game.Instance.FSM.CurrState as StateInGame;
        if(currState == null) {
            Debug.LogError("[SailControlManager][IncrementAutoSails] Current FSM's State in not the StateInGame".ColorTo("ff4000ff"));
            return;
        }

        bool hasJustActivatedAutoSail = false;
        // Carries the current count over only when already in auto and the sail action is marked
        // dirty; otherwise counting starts from 0.
        int correctAutoSailQty = m_boatAction.value >= 10 && Singleton<BoatActionsManager>.Instance.IsSailActionDirty 
            ? m_boatAction.qty 
            : 0;
        // Restart at 1 when not in auto and the last action is at least 60 s old by minute-ceiled
        // time, or when in auto but the end timestamp is missing or already passed. Otherwise add
        // one, e.g. dirty auto with qty 2 and a future end gives 3.
        if((m_boatAction.value < 10 && TimeUtils.UnixTimeStampNowMinuteCeil - m_boatAction.TimestampS >= 60) || (m_boatAction.value >= 10 && (me.AutoSailEndTimestampS == null || me.AutoSailEndTimestampS < TimeUtils.UnixTimeStampNowMinuteCeil))) {
            hasJustActivatedAutoSail = true;
            correctAutoSailQty = 1;
        } else {
            correctAutoSailQty = Mathf.Max(correctAutoSailQty + 1, 1);
        }

        // With no end timestamp, the run starts at the later of race start and server now and
        // lasts qty durations, e.g. 1 h duration, qty 1, race already started: now + 3600.
        // Otherwise the existing end is extended by one duration.
        if(me.AutoSailEndTimestampS == null) {
            long TS = TimeUtils.UnixTimeStampNowServer, raceStartTS = currState.EnterRaceData.StartDateTS;
            me.AutoSailEndTimestampS = (raceStartTS > TS ? raceStartTS : TS) + correctAutoSailQty * TimeUtils.HoursToSeconds(Game.ServerSettings.autoSailDurationInHour);
            hasJustActivatedAutoSail = true;
        } else
            me.AutoSailEndTimestampS += TimeUtils.HoursToSeconds(Game.ServerSettings.autoSailDurationInHour);
        
        if(correctAutoSailQty == 0 && !string.IsNullOrEmpty(STACK_TRACE) && m_boatAction.type == BoatActionType.sail)
            QtyDebug.AddLog(STACK_TRACE, TimeUtils.UnixTimeStampNow);

        // Setup runs without raising the update event, and the push follows afterwards.
        Setup(correctAutoSailQty, STACK_TRACE, Constants.SailsId.Auto, false);

        if(hasJustActivatedAutoSail)
            ForcePushAndSendToServer();
        else
            ForcePush();
    }
    
    public void SetSail(string stackTrace, Constants.SailsId sailId, bool shouldPush, bool shouldInvokeUpdate = true) {
        int value = (int)sailId;

        // Ids that are not declared enum members or are None are ignored, so encoded ids like 13
        // must be declared members to pass.
        if(!IsSailValid(sailId))
            return;

        int currentRawId = (int)base.Value;
        Constants.SailsId currentSailId = (Constants.SailsId)currentRawId;
        // Auto: pick the best owned sail now and store the value 10.
        if(sailId == Constants.SailsId.Auto) {
            m_currentAutoSailId = GetBestSail(true);
            value = 10;
            if(Singleton<SailsListControlManager2>.Instance) Singleton<SailsListControlManager2>.Instance.SetAutoSail();
        } else if(sailId > Constants.SailsId.Auto) {
            int sailIdFromAutoCounter = value - 10;
            if(sailIdFromAutoCounter > 7)
                m_currentAutoSailId = GetBestSail(true);
            else
                m_currentAutoSailId = (Constants.SailsId)sailIdFromAutoCounter;
            value = 10;
            if(Singleton<SailsListControlManager2>.Instance) Singleton<SailsListControlManager2>.Instance.SetAutoSail();
        } else if(currentSailId == Constants.SailsId.Auto) {
            m_currentAutoSailId = Constants.SailsId.None;
            Game.Instance.PlayerManager.Me.AutoSailEndTimestampS = null;
            m_boatAction.qty = 0;
            QtyDebug.AddLog(stackTrace, TimeUtils.UnixTimeStampNow);
        }

        if(Singleton<SailsListControlManager2>.Instance) Singleton<SailsListControlManager2>.Instance.SetAutoSail();

        // Resync after the end timestamp may have been cleared just above.
        UpdateAutoSailTimer(false);

        // Compared after normalising to 10, so switching between auto variants does not count as a
        // change.
        bool shouldUpdateUI = m_boatAction.value != value;

        if(shouldPush)
            base.Value = value;
        else {
            // Non-push with no change only refreshes the button and returns, skipping the VMG
            // refresh and problem clearing.
            if(!shouldUpdateUI)
            {
                _UdpateSailButton();
                return;
            }

            m_boatAction.value = value;
            if(shouldInvokeUpdate)
                m_eventUpdate.Invoke(m_boatAction);
        }

        BestVMG bestVMG = Singleton<BestVMG>.Instance;
        if(bestVMG != null) bestVMG.Refresh();

        _UdpateSailButton();

        // Analytics get the requested id as passed, not the normalised value, with the owned-sail
        // count defaulting to 1 when the player is missing.
        if(shouldPush) {
            int availableSail = 1;
            if(Game.Instance.PlayersManager.Me != null) {
                availableSail = Game.Instance.PlayersManager.Me.OwnedSails.Count;
            }
            Game.Instance.AnalyticsManager.RaceSail((int)sailId, availableSail);
        }

        // Any value change clears the bad-sail problem flag together with its on-screen message.
        if(shouldUpdateUI) {
            ActionMessages actionMessages = Singleton<ActionMessages>.Instance;
            ActionMessages actionMsgRef = actionMessages;
            if(actionMessages != null && actionMsgRef.ContainsActionType("raceInfoProblemBadSail")) {
                _RemoveProblemFlags(new RaceProblem[] { RaceProblem.badSail });
                actionMsgRef.RemoveActionTypes("raceInfoProblemBadSail");
            }
        }
    }

    public Sprite GetSailSprite(Constants.SailsId _sailId, bool white) {
        if(_sailId == Constants.SailsId.Code0)
            return white ? Code0IconWhite : Code0IconColored;
        else if(_sailId == Constants.SailsId.HeavyGnk)
            return white ? HeavyGnkIconWhite : HeavyGnkIconColored;
        else if(_sailId == Constants.SailsId.Jib)
            return white ? JibIconWhite : JibIconColored;
        else if(_sailId == Constants.SailsId.LightGnk)
            return white ? LightGnkIconWhite : LightGnkIconColored;
        else if(_sailId == Constants.SailsId.LightJib)
            return white ? LightJibIconWhite : LightJibIconColored;
        else if(_sailId == Constants.SailsId.Spi)
            return white ? SpiIconWhite : SpiIconColored;
        else if(_sailId == Constants.SailsId.Staysail)
            return white ? StaySailIconWhite : StaySailIconColored;
        else {
            // Covers Auto and every encoded auto id above it.
            if(_sailId >= Constants.SailsId.Auto)
                return AutoSailIcon;
            return NoSail;
        }
    }
    
    /// <summary>
    /// Ends auto mode locally: falls back to the cached or best sail, or Jib when that id is not
    /// positive, zeroes the quantity, clears the end timestamp and, with it gone, stops the
    /// counter.
    /// </summary>
    public void DeactivateAutoSailsOnClient() {
        if(m_currentAutoSailId == Constants.SailsId.None) {
            m_currentAutoSailId = GetBestSail(true);
        }
        PlayerMe me = Game.Instance.PlayersManager.Me;
        m_boatAction.qty = 0;
        SetSail("SailControlManager.DeactivateAutoSailsOnClient(1)", (int)m_currentAutoSailId > 0 ? m_currentAutoSailId : Constants.SailsId.Jib, false);
        me.AutoSailEndTimestampS = null;
        if(Singleton<SailsListControlManager2>.Instance) Singleton<SailsListControlManager2>.Instance.SetAutoSail();
        UpdateAutoSailTimer(false);
        QtyDebug.AddLog("SailControlManager.DeactivateAutoSailsOnClient(2)", TimeUtils.UnixTimeStampNow);
    }

    /// <summary>
    /// Restarts the counter only when forced or when the end timestamp changed; otherwise it just
    /// resumes. With no positive end timestamp, the counter is stopped and unhooked.
    /// </summary>
    public void UpdateAutoSailTimer(bool shouldForce = false) {
        PlayerMe me = Game.Instance.PlayersManager.Me;
        if(me.AutoSailEndTimestampS != null && me.AutoSailEndTimestampS > 0) {
            StateInGame currState = Game.Instance.FSM.CurrState as StateInGame;
            long autoSailEndTS = me.AutoSailEndTimestampS.Value;
            if(shouldForce || AutoSailCounter.endTS != autoSailEndTS) {
                // Handlers are detached before reattaching so repeated calls never stack
                // subscriptions; if Go fails they stay detached.
                AutoSailCounter.OnCounterUpdate -= OnAutoSailCounterUpdate;
                AutoSailCounter.OnCounterEnd = null;
                if(AutoSailCounter.Go(autoSailEndTS)) {
                    AutoSailCounter.OnCounterUpdate += OnAutoSailCounterUpdate;
                    AutoSailCounter.OnCounterEnd += DeactivateAutoSailsOnClient;
                }
            } else
                AutoSailCounter.Resume();
            // During the waiting phase of a record race the countdown is frozen, so auto time is
            // not used before the start.
            if(currState != null && currState.EnterRaceData != null && currState.EnterRaceData.RaceInfos.state == StateInRace.waiting && currState.EnterRaceData.RaceInfos.raceType == RaceType.record) {
                AutoSailCounter.Frozen = true;
            } else {
                AutoSailCounter.Frozen = false;
            }
        } else {
            AutoSailCounter.OnCounterUpdate -= OnAutoSailCounterUpdate;
            AutoSailCounter.OnCounterEnd = null;
            AutoSailCounter.Stop();
        }
    }

    /// <summary>
    /// Returns the sail with the highest VPP speed for the wind at a position and heading; if any
    /// of the three inputs is NaN, all three come from the player. Returns None without a player.
    /// </summary>
    public Constants.SailsId GetBestSail(bool ownedOnly, float deltaHours = 0f, float latitude = float.NaN, float longitude = float.NaN, float heading = float.NaN) {
        Game game = Game.Instance;
        PlayerMe me = game != null && game.PlayersManager != null ? game.PlayersManager.Me : null;
        if(me == null)
            return Constants.SailsId.None;
        if(float.IsNaN(latitude) || float.IsNaN(longitude) || float.IsNaN(heading)) {
            latitude = me.Latitude;
            longitude = me.Longitude;
            heading = me.Heading;
        }

        Constants.SailsId[] sails = null;
        int len;
        if(ownedOnly) {
            sails = me.OwnedSails.ToArray();
            len = sails.Length;
        } else {
            // Copies enum values from index 1 on, skipping the first, so the final slot keeps the
            // enum's default value.
            Array sailIds = Enum.GetValues(typeof(Constants.SailsId));
            len = sailIds.Length;
            sails = new Constants.SailsId[len];
            Array.Copy(sailIds, 1, sails, 0, len-1);
        }

        // Wind is sampled at the manager's start offset plus deltaHours.
        WindData? windData = Game.Instance.WindsManager != null ? Game.Instance.WindsManager.GetWindData(latitude, longitude, Game.Instance.WindsManager.StartDeltaHours + deltaHours) : null;
        if(!windData.HasValue)
            return SailId != Constants.SailsId.Auto ? SailId : (m_currentAutoSailId != Constants.SailsId.None ? m_currentAutoSailId : Constants.SailsId.Jib);

        WindData wind = windData.Value;
        float vppSpeedKnots;
        Constants.SailsId bestSail = Constants.SailsId.Jib;
        // Jib is the baseline, so it wins unless a listed sail is at least as fast.
        float bestSpeedKnots = Game.Instance.VPPDataManager.GetVPPSpeedKnots((int)bestSail, wind.SpeedKmh, wind.AngleDegree, heading);
        for(int i = 0; i < len; i++) {
            Constants.SailsId sail = sails[i];
            // Scanning stops at the first auto-range id, relying on plain sails preceding it in
            // the array.
            if(sail >= Constants.SailsId.Auto)
                break;
            vppSpeedKnots = Game.Instance.VPPDataManager.GetVPPSpeedKnots((int)sail, wind.SpeedKmh, wind.AngleDegree, heading);
            if(float.IsNaN(vppSpeedKnots))
                vppSpeedKnots = 0f;
            // Ties go to the later sail, e.g. Jib 8 kn and Spi 8 kn picks Spi; NaN speeds count as
            // 0.
            if(vppSpeedKnots < bestSpeedKnots)
                continue;
            bestSail = sail;
            bestSpeedKnots = vppSpeedKnots;
        }

        return bestSail;
    }

    /// <summary>
    /// Accepts any declared enum member except None; auto-range members are rejected when
    /// shouldExcludeAuto is set. Undeclared values return false.
    /// </summary>
    public bool IsSailValid(Constants.SailsId sailId, bool shouldExcludeAuto = false) {
        Array sailIds = Enum.GetValues(typeof(Constants.SailsId));
        int len = sailIds.Length;
        Constants.SailsId[] sails = new Constants.SailsId[len];
        Array.Copy(sailIds, sails, len);
        for(int i = 0; i < len; i++) {
            Constants.SailsId currentSailId = sails[i];
            if(currentSailId == sailId) {
                if(currentSailId >= Constants.SailsId.Auto) {
                    if(shouldExcludeAuto)
                        return false;
                    return true;
                }
                if(currentSailId == Constants.SailsId.None)
                    return false;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Casts and forwards to the enum overload.
    /// </summary>
    private bool IsSailValid(int sailId, bool shouldExcludeAuto = false) {
        return IsSailValid((Constants.SailsId)sailId);
    }

    /// <summary>
    /// The icon and the sail list always show the concrete sail, even in auto mode.
    /// </summary>
    private void _UdpateSailButton() {
        m_BtnSailIcon.sprite = GetSailSprite(SailIdNoAuto, false);
        if(Singleton<SailsListControlManager2>.Instance)
            Singleton<SailsListControlManager2>.Instance.NewSailSelected(SailIdNoAuto);
        if(IsAutoSailActivated) {
            // In auto mode the label shows the remaining countdown; otherwise the localised sail
            // name, falling back to the enum name.
            m_BtnSailAutoLabel.text = AutoSailCounter.CounterInSeconds.FormatDurationNoSeconds(Game.Instance.Localizator);
        } else {
            m_BtnSailLabel.text = IsSailValid(SailIdNoAuto, true) ? Game.Instance.Localizator.GetLoc("vro.app.general.SailName" + SailIdNoAuto, SailIdNoAuto.ToString()) : null;
        }

        // Exactly one of the two buttons is visible, depending on auto mode.
        if(m_BtnSail != null) m_BtnSail.gameObject.SetActive(!IsAutoSailActivated);
        if(m_BtnAutoSail != null) m_BtnAutoSail.gameObject.SetActive(IsAutoSailActivated);
    }

    /// <summary>
    /// Per-tick counter callback that keeps the auto label in step between full button refreshes.
    /// </summary>
    private void OnAutoSailCounterUpdate(long remainingTimeSecs) {
        m_BtnSailAutoLabel.text = remainingTimeSecs.FormatDurationNoSeconds(Game.Instance.Localizator);
    }
}
