/*
 * Manages the program list of the programs popup on top of the generic option list: it takes its
 * maximum from the user settings, maps dot touches to the selection, and buys a new program card.
 * After a successful purchase it builds a ProgData seeded from the last program, or else from the
 * current heading control, and appends it through the control manager. Each count update copies
 * stored timestamps onto the matching buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// Class to manage the programs
/// </summary>
public class ProgramControlListManager : OptionControlListManager<ProgramControlManager,ProgramControlListManager> {

    //=== NEEDED OBJECT ===//

    [SerializeField]
    public OverlayPopupPrograms m_popupPrograms;

    /// <summary>
    /// The default max number of elts
    /// </summary>
    protected override int _MaxNumElts { get { 
            // Falls back to the base maximum while the game, player details or user settings are
            // not yet available.
            if (Game.Instance == null || Game.Instance.PlayerDetails == null || Game.Instance.PlayerDetails.userSettings == null) return base._MaxNumElts;
            return Game.Instance.PlayerDetails.userSettings.ProgMaxNumber;
        }
    }

    protected override void Start() {
        // Cleared before base.Start runs, so the base setup builds button labels with no prefix.
        m_btnTextPrefix = "";
        base.Start();
    }

    #region View_Callbacks

    /// <summary>
    /// Callback on prog dot touched
    /// </summary>
    /// <param name="progDot"></param>
    public void OnProgDotTouched(ProgDot progDot)
    {
        ProgramControlManager progManager = ProgramControlManager.Instance;
        if (progManager == null) return;
        if (!m_popupPrograms.IsShown)
        {
            // With the popup hidden, any selection is cleared, and it is written only when one
            // exists.
            if (progManager.SelectionIndex != -1) progManager.SelectionIndex = -1;
        } else {
            progManager.SelectionIndex = progDot.Index;
        }
    }

    /// <summary>
    /// Called on card purchase
    /// </summary>
    public void OnPurchaseProgClick()
    {
        // The card is requested for position Count + 1, the slot the new program would occupy.
        CardsManager.Instance.PurchaseAction(OnResponseProgPurchased, BoatCardType.PR, m_controlManager.Count + 1, true);
    }

    private void OnResponseProgPurchased(bool response) {
        if (response)
        {
            float value = 0f;
            long extraTime = 0;
            bool isAutoTwa = false;
            ProgramControlManager progManager = ProgramControlManager.Instance;

            if (progManager != null)
            {
                ProgData? lastProg = progManager.LastProg;
                if (lastProg.HasValue)
                {
                    // The assignment inside the condition records the mode while choosing whether
                    // TWA or heading is copied.
                    if (isAutoTwa = lastProg.Value.AutoTwa)
                    {
                        value = lastProg.Value.Twa;
                    }
                    else
                    {
                        value = lastProg.Value.Heading;
                    }
                }
                else
                {
                    HeadingControlManager headingControlManager = HeadingControlManager.Instance;
                    if (headingControlManager != null)
                    {
                        if (isAutoTwa = headingControlManager.IsAutoTwaActivated)
                        {
                            value = headingControlManager.Twa;
                        }
                        else
                        {
                            value = headingControlManager.Heading;
                        }
                    }
                    // Only this branch sets extraTime to one hour; when a previous program exists
                    // it stays 0.
                    extraTime = Constants.kHour;
                }
            }

            // If no ProgramControlManager exists, a program is still added with value 0, no auto
            // TWA and no extra time.
            ProgData progData = new ProgData(isAutoTwa, value, extraTime);
            _Add(progData);
        }
    }

    #endregion View_Callbacks

    //=== PRIVATE FUNCTIONS ===//

    #region Utils

    protected override bool _Add(object value) {
        // Values of any other type are rejected with false instead of being cast.
        if (!(value is ProgData)) return false;
        return _Add((ProgData)value);
    }
    
    protected bool _Add(ProgData progData) {
        return m_controlManager.Add(progData);
    }

    #region Graphical_Updates

    protected override void _UpdateCount(bool shouldUpdateSelection = true)
    {
        base._UpdateCount(shouldUpdateSelection);
        int count = Count;
        for (int i = 0; i < count; ++i)
        {
            // Button i gets the timestamp of value i, so the buttons follow the stored order.
            m_buttonSelectabelOptions[i].Timestamp = m_controlManager.Values[i].Timestamp;
        }
    }

    /// <summary>
    /// Call to display the progInfo
    /// </summary>
    protected override void OnDisplayInfoContainer()
    {
        // Currently nothing
    }

    #endregion Graphical_Updates

    #endregion Utils

}
