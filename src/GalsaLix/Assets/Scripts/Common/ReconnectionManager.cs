/*
 * Holds one pending reconnection record (a target FSM state plus an optional purchase) for the
 * authenticated GameSparks user, and keeps it across scene loads. Push stores the record, or
 * clears it when no authenticated user exists. ProcessPushedState switches the FSM to the stored
 * state once and marks it processed. ProcessPushedPurchase, meant to run after that, waits the
 * configured delay and, once the FSM is in the purchase target state, clears the record and forces
 * the purchase through the credits shop popup. A failed user, session or game check clears the
 * record.
 */
using System;
using System.Collections;
using System.Text;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Helper to process an FSM state with delay on reboot after a disconnect.
/// </summary>
public class ReconnectionManager : Singleton<ReconnectionManager>
{
    /// <summary>
    /// Tag used to find the credits shop popup through LobbyPopupManager.
    /// </summary>
    private const string _PopupShopTag = "CreditsShop";
    
    [Serializable]
    public class Data
    {
        #region FSM State
        [Header("Pushed FSM State")]
        public string TargetState;
        public object TargetStateArg;
        public bool IsStateProcessed;

        #endregion

        #region Purchase
        [Header("Pushed Purchase")]
        public string PurchaseId;
        public string PurchaseTargetState;
        public int PurchaseRaceId;
        public int PurchaseLegNum;
        public bool PurchaseIsRaceRelated;
        #endregion

        #region User
        [Header("User")]
        public string UserId;
        #endregion
        
        #region Queries
        /// <summary>
        /// A record needs a user id and either a target state or both a purchase id and a purchase
        /// target state. For example, a PurchaseId with no PurchaseTargetState and no TargetState
        /// is invalid.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(UserId)
                         && (!string.IsNullOrEmpty(TargetState) || (!string.IsNullOrEmpty(PurchaseId) && !string.IsNullOrEmpty(PurchaseTargetState))); }
        }
        #endregion
        
        #region Overrides
        public override string ToString()
        {
            var builder = new StringBuilder("{");
            builder.AppendFormat("TargetState : {0}, TargetStateArg : {1}, PurchaseId : {2}, PurchaseTargetState : {3}, " +
                                 "PurchaseRaceId : {4}, PurchaseLegNum : {5}, PurchaseIsRaceRelated : {6}, UserId : {7}",
                                 TargetState, TargetStateArg, PurchaseId, PurchaseTargetState, PurchaseRaceId, PurchaseLegNum, PurchaseIsRaceRelated,
                                 UserId);
            return builder.Append("}").ToString();
        }
        #endregion
        
        #region Creation
        public Data() { }
        #endregion
    }

    #region Properties
    public Data CurrentData { get; private set; }

    public bool HasData
    {
        get { return CurrentData != null; }
    }

    /// <summary>
    /// False whenever no record exists, so callers need no separate null check.
    /// </summary>
    public bool IsStateProcessed
    {
        get { return CurrentData != null && CurrentData.IsStateProcessed; }
    }
    #endregion

    #region Setup
    /// <summary>
    /// Zero or negative skips the wait entirely.
    /// </summary>
    [Header("Setup")]
    public float PushPurchasedProcessDelayS = 1f; // How long to wait after entering pushed state before processing pushed purchase
    #endregion
    
    #region Init
    protected override void OnAwake()
    {
        base.OnAwake();
        
        CurrentData = null;

        // Kept alive across scene loads so a record pushed before a reload is still there
        // afterwards.
        DontDestroyOnLoad(gameObject);
    }
    #endregion
    
    #region Logic
    public void Push(string targetState, object targetStateArg = null, string purchaseId = null, string purchaseTargetState = null,
                     int purchaseRaceId = 0, int purchaseLegNum = 0, bool purchaseIsRaceRelated = false)
    {
        // Without an authenticated user id there is nothing to tie the record to, so any earlier
        // record is dropped as well.
        if (!GS.Available || !GS.Authenticated || GS.GSPlatform == null || string.IsNullOrEmpty(GS.GSPlatform.UserId))
        {
            Clear();
            return;
        }
        
        // Replaces any earlier record, and the user id comes from the current session rather than
        // from the caller.
        CurrentData = new Data
        {
            TargetState = targetState,
            TargetStateArg = targetStateArg,
            PurchaseId = purchaseId,
            PurchaseTargetState = purchaseTargetState,
            UserId = GS.GSPlatform.UserId,
            
            PurchaseRaceId = purchaseRaceId,
            PurchaseLegNum = purchaseLegNum,
            PurchaseIsRaceRelated = purchaseIsRaceRelated,
            
            IsStateProcessed = false
        };
    }

    public void Push(Data data)
    {
        if (data == null)
        {
            Clear();
            return;
        }
        
        // Only the payload fields are forwarded, so IsStateProcessed resets to false and UserId
        // becomes the current session user, whatever the passed data held.
        Push(data.TargetState, data.TargetStateArg, data.PurchaseId, data.PurchaseTargetState, data.PurchaseRaceId, data.PurchaseLegNum, data.PurchaseIsRaceRelated);
    }
    
    public bool ProcessPushedState()
    {
        if (!HasData)
            return false;
        
        if (!CurrentData.IsValid)
        {
            Clear();
            return false;
        }
        
        // A record pushed for another user, or one whose session has been lost, is discarded.
        if (!GS.Available || !GS.Authenticated || GS.GSPlatform == null || CurrentData.UserId != GS.GSPlatform.UserId)
        {
            Clear();
            return false;
        }
        
        // Returns false but keeps the record, so the purchase step can still use it.
        if (CurrentData.IsStateProcessed)
            return false;
        
        if (Game.Instance == null || Game.Instance.FSM == null)
        {
            Clear();
            return false;
        }
        
        // Marked before the state change, so later calls return false instead of switching again.
        CurrentData.IsStateProcessed = true;

        // IsValid can pass with an empty TargetState when purchase fields are set. That case, and
        // the login state, fall back to the lobby.
        if (string.IsNullOrEmpty(CurrentData.TargetState) || CurrentData.TargetState == "StateLoginIn")
            CurrentData.TargetState = "StateInLobby"; // Default to safest state possible
        
        Debug.LogFormat("Launching pushed state process ({0})".ColorTo("7a92ffff"), CurrentData.TargetState.ColorTo("ffce00ff"));
        
        Game.Instance.FSM.ChangeState(CurrentData.TargetState, CurrentData.TargetStateArg, true);
        
        return true;
    }

    public void ProcessPushedPurchase()
    {
        this.StopAndStartCoroutine("_ProcessPushedPurchaseDelayed");
    }
    
    private IEnumerator _ProcessPushedPurchaseDelayed()
    {
        if (PushPurchasedProcessDelayS > 0)
            yield return new WaitForSeconds(PushPurchasedProcessDelayS);
        
        // The purchase step acts only after ProcessPushedState has run for this record.
        if (!HasData || !IsStateProcessed)
            yield break;
        
        if (!CurrentData.IsValid)
        {
            Clear();
            yield break;
        }
	        
        if (!GS.Available || !GS.Authenticated || GS.GSPlatform == null || CurrentData.UserId != GS.GSPlatform.UserId)
        {
            Clear();
            yield break;
        }
        
        State currentState = Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState : null;
        if (currentState == null)
        {
            Clear();
            yield break;
        }
        
        // When the FSM is not yet in the purchase target state, the record is kept so a later call
        // can retry.
        if (currentState.Name != CurrentData.PurchaseTargetState)
            yield break;
        
        string purchaseId = CurrentData.PurchaseId;
        int raceId = CurrentData.PurchaseRaceId;
        int legNum = CurrentData.PurchaseLegNum;
        bool isPurchaseRaceRelated = CurrentData.PurchaseIsRaceRelated;
        
        // Cleared before any lookup below, so a purchase is attempted at most once per record even
        // if the popup lookups fail.
        Clear();

        if (string.IsNullOrEmpty(purchaseId))
            yield break;
        
        // Race and leg are compared only while in StateInGame or StateInViewer. For example,
        // pushed race 12 leg 2 against a viewer showing race 12 leg 3 stops here. In any other
        // state the check is skipped and the purchase proceeds.
        if (isPurchaseRaceRelated)
        {
            int raceIdCompare = -1;
            int legNumCompare = -1;
            
            if (currentState is StateInGame)
            {
                raceIdCompare = (currentState as StateInGame).EnterRaceData.RaceId;
                legNumCompare = (currentState as StateInGame).EnterRaceData.LegNum;
            }
            else if (currentState is StateInViewer)
            {
                raceIdCompare = (currentState as StateInViewer).EnterRaceData.RaceId;
                legNumCompare = (currentState as StateInViewer).EnterRaceData.LegNum;
            }
            
            Debug.LogFormat("Checking race id ({0} -> {1}) and leg num ({2} -> {3}) for race-related pushed purchase with id {4}", raceId, raceIdCompare, legNum, legNumCompare, purchaseId);
            
            if (currentState is StateInGame || currentState is StateInViewer)
            {
                if (raceIdCompare != raceId
                    || legNumCompare != legNum)
                    yield break;
            }
        }
        
        Debug.LogFormat("processing pushed purchase with id {0}...".ColorTo("7a92ffff"), purchaseId.ColorTo("ffce00ff"));
        
        if (LobbyPopupManager.Instance == null)
            yield break;
        
        OverlayPopupCreditsShop popupShop = LobbyPopupManager.Instance.FindPopupByTag(_PopupShopTag) as OverlayPopupCreditsShop;
        if (popupShop == null)
            yield break;
        
        OverlayPopupCreditShopManager popupShopManager = popupShop.GetComponentInChildren<OverlayPopupCreditShopManager>();
        if (popupShopManager == null)
            yield break;
        
        Debug.LogFormat("...launching pushed purchase process for id {0}".ColorTo("7a92ffff"), purchaseId.ColorTo("ffce00ff"));
        
        // Unknown ends the process. Fullpack opens no pane, CreditsPack opens the credits pane,
        // and any other type opens Pane2.
        PurchaseProductType purchaseType = popupShopManager.ForcePurchase(purchaseId);
        
        if (purchaseType == PurchaseProductType.Unknown)
            yield break;
        
        if (purchaseType != PurchaseProductType.Fullpack)
            popupShop.Open((int)(purchaseType == PurchaseProductType.CreditsPack ? LobbyPopupManager.PopupPane.PaneCredits : LobbyPopupManager.PopupPane.Pane2), 0);
    }

    public void Clear()
    {
        CurrentData = null;
    }
    #endregion
}
