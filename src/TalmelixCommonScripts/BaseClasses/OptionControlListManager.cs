/*
 * Drives a row of numbered toggle buttons plus a "+" button that mirror the entries of a
 * SelectableControlManager, and shows an info, purchase or stock panel depending on the selection.
 * RefreshDisplay builds the buttons (cloning the first one as needed), subscribes to the control
 * manager's events and ends in _UpdateCount. Clicks go through _OnButtonClick, which maps the
 * toggle to an index and writes the shared SelectionIndex. The control manager's events come back
 * through _OnUpdate, _OnSelectionIndexChange or _OnRefreshAll, all ending in
 * _UpdateContainersVisibility. SelectionIndex doubles as a mode: 0..Count-1 is an entry, Count is
 * the plus button, -1 is nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Class to manage the option List (e.g autoSail, programs, cards)
/// </summary>
public abstract class OptionControlListManager<T, S> : Singleton<S> where T : SelectableControlManager<T> where S : OptionControlListManager<T, S>
{
    //=== NEEDED OBJECT ===//

    public int Count { get { return m_controlManager.Count; } }
    public string Prefix { get { return m_btnTextPrefix; } }
    #region Needed_Objects

    /// <summary>
    /// Supplies Count and holds the SelectionIndex that every graphical update here reads and
    /// writes.
    /// </summary>
    [SerializeField]
    protected T m_controlManager;
    /// <summary>
    /// Visible only while Count is below _MaxNumElts; _GetToggleIndex maps it to index Count, one
    /// past the last entry.
    /// </summary>
    [SerializeField]
    protected ToggleScaleWithLabel m_plusButton;
    /// <summary>
    /// The three containers below are switched by _UpdateContainersVisibility so that at most one
    /// of them is active after it runs.
    /// </summary>
    [SerializeField]
    protected GameObject m_purchaseContainer;
    [SerializeField]
    protected GameObject m_infoContainer;
    [SerializeField]
    protected OptionStockDisplay m_stockContainer;

    #endregion Needed_Objects

    //=== REQUIRED MANUALLY ASSIGNED DATAS ===//

    #region Manual_Datas

    [SerializeField]
    protected List<ToggleScaleWithLabel> m_eltsButtons = new List<ToggleScaleWithLabel>();
    /// <summary>
    /// Its height is set by the IsExtended setter to m_heightRegular or m_heightExtended.
    /// </summary>
    [SerializeField]
    protected RectTransform m_gridContainerTransform;
    [SerializeField]
    protected float m_heightRegular = 268f;
    [SerializeField]
    protected float m_heightExtended = 443f;

    #endregion Manual_Datas

    //=== PROTECTED ATTRIBUTES ===//

    #region Protected_Attributes

    [SerializeField]
    protected int m_numMaxElts = 9;
    /// <summary>
    /// Number of buttons RefreshDisplay makes sure exist in m_eltsButtons; _OnUpdate indexes
    /// buttons up to this bound.
    /// </summary>
    protected int m_maxListElts = 15;
    /// <summary>
    /// Only buttons carrying a ButtonSelectableOption are added, so positions in this list can
    /// differ from those in m_eltsButtons.
    /// </summary>
    protected List<ButtonSelectableOption> m_buttonSelectabelOptions = new List<ButtonSelectableOption>();
    protected bool m_isExtended = false;
    /// <summary>
    /// Prepended to the 1-based button number; with the default empty prefix the labels read "1",
    /// "2", and so on.
    /// </summary>
    protected string m_btnTextPrefix = "";

    #endregion Protected_Attributes

    //=== PROTECTED PROPERTIES ===//

    public bool IsExtended { 
        get { return m_isExtended; }
        // Setting the flag also resizes the grid container at once, so the layout follows the flag
        // without a separate refresh.
        set { 
            m_isExtended = value;
            Vector2 sizeDelta = m_gridContainerTransform.sizeDelta;
            sizeDelta.y = value ? m_heightExtended : m_heightRegular;
            m_gridContainerTransform.sizeDelta = sizeDelta;
        }
    }
    /// <summary>
    /// Upper bound on entries used to decide whether the plus button is offered; subclasses may
    /// override it.
    /// </summary>
    protected virtual int _MaxNumElts { get { return m_numMaxElts; } }

    //=== PUBLIC METHODS ===//

    #region Public_Methods

    /// <summary>
    /// Called on initialization
    /// </summary>
    protected virtual void Start() {
        // Uses the default argument, so the selection starts cleared to -1.
        RefreshDisplay();
    }

    /// <summary>
    /// Update display
    /// </summary>
    /// <param name="shouldUpdateSelection"></param>
    public void RefreshDisplay(bool shouldUpdateSelection = false)
    {
        // Set Extended state
        IsExtended = Game.Instance != null && Game.Instance.PlayerDetails != null && Game.Instance.PlayerDetails.userSettings != null && !Game.Instance.PlayerDetails.userSettings.IsExpired;

        // Unless the caller asks to keep it, the selection is reset to -1 before the handlers are
        // attached.
        if (!shouldUpdateSelection) m_controlManager.SelectionIndex = -1;

        // Init events
        // All
        m_controlManager.RemoveUpdateListener(_OnUpdate);
        // Each add follows a removal of the same handler, so calling RefreshDisplay again leaves a
        // single subscription.
        m_controlManager.AddUpdateListener(_OnUpdate);
        m_controlManager.RemoveSelectIndexEventListener(_OnSelectionIndexChange);
        m_controlManager.AddSelectIndexEventListener(_OnSelectionIndexChange);
        m_controlManager.RemoveSelectAndUpdateEventListener(_OnRefreshAll);
        m_controlManager.AddSelectAndUpdateEventListener(_OnRefreshAll);

        // Disable
        m_purchaseContainer.SetActive(false);
        // Stock is the default view here; _UpdateCount at the end decides which container stays
        // visible.
        m_infoContainer.SetActive(false);
        m_stockContainer.gameObject.SetActive(true);

        // Set up Elts button list
        m_buttonSelectabelOptions.Clear();

        // The first button serves as the template for every clone, so an empty list cannot be
        // built from.
        if (m_eltsButtons.Count == 0) throw new System.Exception("[OptionControlListManager] At least on button must be present in the list".ColorTo("ff4000ff"));

        ButtonSelectableOption buttonOption;
        ToggleScaleWithLabel toggle0 = m_eltsButtons[0];
        toggle0.gameObject.SetActive(true);
        // With an empty prefix this gives label "1" and object name "Btn1".
        toggle0.Label = (m_btnTextPrefix + 1);
        toggle0.name = "Btn" + toggle0.Label;
        toggle0.SetPhase(TogglePhase.Idle);
        toggle0.AddToggleEventListener(_OnButtonClick);
        buttonOption = toggle0.GetComponent<ButtonSelectableOption>();
        if (buttonOption != null) m_buttonSelectabelOptions.Add(buttonOption);
        // Fills indices 1..m_maxListElts-1; with 15 slots and 2 serialized buttons, 13 clones are
        // created.
        for (int i = 1; i < m_maxListElts; ++i)
        {
            ToggleScaleWithLabel toggle;
            if (m_eltsButtons.Count <= i)
            {
                // The clone copies toggle0 as it is now (active, labelled "1"), and is then
                // relabelled and reparented to toggle0's parent below.
                GameObject go = GameObject.Instantiate(toggle0.gameObject);
                toggle = go.GetComponent<ToggleScaleWithLabel>();
                m_eltsButtons.Add(toggle);
            }
            else
            {
                toggle = m_eltsButtons[i];
            }

            // Each button is activated while being configured and hidden again afterwards;
            // _UpdateCount later shows the first Count of them.
            toggle.gameObject.SetActive(true);
            toggle.transform.SetParent(toggle0.transform.parent, false);
            toggle.Label = (m_btnTextPrefix + (i+1));
            toggle.name = "Btn" + toggle.Label;
            toggle.SetPhase(TogglePhase.Idle);
            toggle.RemoveToggleEventListener(_OnButtonClick);
            toggle.AddToggleEventListener(_OnButtonClick);
            toggle.gameObject.SetActive(false);

            buttonOption = toggle.GetComponent<ButtonSelectableOption>();
            if (buttonOption != null) m_buttonSelectabelOptions.Add(buttonOption);
        }
        // The template is hidden too; _UpdateCount shows it again once Count is at least 1.
        toggle0.gameObject.SetActive(false);

        // Plus Button
        m_plusButton.Label = "+";
        // Moving the plus button to the end keeps it after the clones just appended to the same
        // parent.
        m_plusButton.transform.SetAsLastSibling();
        m_plusButton.AddToggleEventListener(_OnButtonClick);

        // Refresh count
        _UpdateCount(shouldUpdateSelection);
    }

    /// <summary>
    /// Remove all user data
    /// </summary>
    void OnDestroy()
    {
        // Detaches the handlers attached in RefreshDisplay so the control manager stops calling
        // into this destroyed object.
        m_plusButton.RemoveAllClickListeners();
        m_controlManager.RemoveUpdateListener(_OnUpdate);
        m_controlManager.RemoveSelectIndexEventListener(_OnSelectionIndexChange);
        m_controlManager.RemoveSelectAndUpdateEventListener(_OnRefreshAll);
    }

    /// <summary>
    /// Update the display
    /// </summary>
    public void Refresh() {
        // Uses the default of _UpdateCount, so button phases are reapplied as well as visibility.
        _UpdateCount();
    }

    #endregion Public_Methods

    //=== PROTECTED FUNCTIONS ===//

    #region Protected_Functions

    /// <summary>
    /// Called on add button press
    /// </summary>
    /// <returns></returns>
    protected abstract bool _Add(object value);

    /// <summary>
    /// Called on each button click
    /// </summary>
    /// <param name="index"></param>
    /// <param name="phase"></param>
    protected virtual void _OnButtonClicked(int index, TogglePhase phase) { }

    /// <summary>
    /// Called to display the info container
    /// </summary>
    protected abstract void OnDisplayInfoContainer();

    /// <summary>
    /// Called to remove - Beware you cannot remove Applied card
    /// </summary>
    /// <param name="selectionIndex"></param>
    /// <returns></returns>
    protected bool _Remove(int selectionIndex)
    {
        // Plays the confirm sound only if a SoundsManager exists, then returns whatever the
        // control manager's Remove reports.
        if (SoundsManager.Instance != null) SoundsManager.Instance.TryPlaySound(SoundAction.friendlyConfirmButton);
        return m_controlManager.Remove(selectionIndex);
    }

    #endregion Protected_Functions

    //=== FUNCTION CALLBACKS ===//

    #region View_Callbacks

    /// <summary>
    /// Called on any button click
    /// </summary>
    protected virtual void _OnButtonClick(TogglePhase phase, ToggleScaleWithLabel toggle)
    {
        // A toggle that doesn't advance by itself is advanced here, and the phase argument is
        // replaced by its new phase.
        if (!toggle.IsAutoToggle)
        {
            toggle.SetPhase(toggle.NextPhase);
            phase = toggle.Phase;
        }
        // -1 for an unknown or hidden toggle, Count for the plus button.
        int index = _GetToggleIndex(toggle);
        // The subclass hook runs before the -1 check, so it also receives clicks that resolve to
        // no entry.
        _OnButtonClicked(index, phase);
        if (index < 0) return;
        // Phase1 selects, Idle deselects, Phase3 removes; any other phase only reaches
        // _OnButtonClicked.
        if (phase == TogglePhase.Phase1)
        {
            // For the plus button this sets SelectionIndex to Count, which
            // _UpdateContainersVisibility treats as the purchase view.
            m_controlManager.SelectionIndex = index;
            _UpdateCount();
        }
        else if (phase == TogglePhase.Idle)
        {
            m_controlManager.SelectionIndex = -1;
            _UpdateCount();
        } else if (phase == TogglePhase.Phase3)
        {
            // Removes the currently selected entry, taken from SelectionIndex rather than from the
            // clicked index.
            _Remove(m_controlManager.SelectionIndex);
        }
    }

    /// <summary>
    /// Called on remove button click
    /// </summary>
    protected void _OnRemoveClick()
    {
        // Removes whichever entry is selected; with SelectionIndex at -1 or Count the result
        // depends on the control manager's Remove.
        _Remove(m_controlManager.SelectionIndex);
    }

    #endregion View_Callbacks

    //=== CONTROL CALLBACKS ===//

    #region Control_Callbacks

    /// <summary>
    /// Called on data updated.
    /// </summary>
    /// <param name="boatAction"></param>
    protected virtual void _OnUpdate(BoatAction boatAction)
    {
        // A null action or null values counts as zero entries, hiding every button in the loop.
        BoatAction.Value[] values = (boatAction == null) ? null : boatAction.values;
        int count = (values == null) ? 0 : values.Length;
        for (int i = 0; i < m_maxListElts; ++i) {
            m_eltsButtons[i].gameObject.SetActive(i < count);
        }
        // _UpdateCount then resets visibility from the control manager's Count and, with false,
        // only refreshes the containers without touching button phases.
        _UpdateCount(false);

        // Update the stock display if not currently editing programs
        if (m_stockContainer.gameObject.activeSelf)
            m_stockContainer.Refresh();
    }

    /// <summary>
    /// Called when the selection changes
    /// </summary>
    /// <param name="newIndex"></param>
    protected void _OnSelectionIndexChange(int newIndex)
    {
        // Reapplies button phases and containers for the new selection; newIndex itself is not
        // used, the control manager's value is read instead.
        _UpdateSelection();
    }

    /// <summary>
    /// Called when the selection changes
    /// </summary>
    /// <param name="newIndex"></param>
    /// <param name="boatAction"></param>
    protected void _OnRefreshAll(int newIndex, BoatAction boatAction)
    {
        // Passes no argument, so _UpdateCount also reapplies the selection phases.
        _UpdateCount();
    }

    #endregion Control_Callbacks

    //=== GRAPHIC UPDATE ===//

    #region Graphical_Updates

    /// <summary>
    /// Updates graphical elements depending on the count
    /// </summary>
    protected virtual void _UpdateCount(bool shouldUpdateSelection = true)
    {
        // Hidden first, then shown again only while count < _MaxNumElts; e.g. with the default 9
        // and 9 entries it stays hidden.
        if (m_plusButton != null) m_plusButton.gameObject.SetActive(false);

        int numBtn = m_eltsButtons.Count;
        int count = Count;

        if (m_plusButton != null) m_plusButton.gameObject.SetActive(count < _MaxNumElts);

        for (int i = 0; i < numBtn; ++i)
        {
            // Skips entries that are missing or have been destroyed.
            if (m_eltsButtons[i] == null || m_eltsButtons[i].gameObject == null) continue;
            if (i < count) {
                m_eltsButtons[i].gameObject.SetActive(true);
            } else {
                m_eltsButtons[i].gameObject.SetActive(false);
            }
            // Labels are rewritten each pass so numbering stays 1..n after an entry is removed.
            m_eltsButtons[i].Label = m_btnTextPrefix + (i + 1).ToString();
        }

        // true reapplies phases and then containers (via _UpdateSelection); false updates the
        // containers only.
        if (shouldUpdateSelection) _UpdateSelection();
        else _UpdateContainersVisibility();
    }

    /// <summary>
    /// Updates graphical elements depending on the selection
    /// </summary>
    protected virtual void _UpdateSelection()
    {
        for (int i = 0; i < Count; ++i) {
            // The selected button keeps a phase strictly between Idle and MaxPhase, otherwise it
            // is set to Phase1; every other visible button goes Idle.
            m_eltsButtons[i].SetPhase(
                (m_controlManager.SelectionIndex == i)
                ? (m_eltsButtons[i].Phase > TogglePhase.Idle && m_eltsButtons[i].Phase < m_eltsButtons[i].MaxPhase ? m_eltsButtons[i].Phase : TogglePhase.Phase1)
                : TogglePhase.Idle
            );
        }
        // The plus button is highlighted only while the selection points one past the last entry.
        m_plusButton.SetPhase((m_controlManager.SelectionIndex == Count) ? TogglePhase.Phase1 : TogglePhase.Idle);

        _UpdateContainersVisibility();
    }

    /// <summary>
    /// Shows the info, purchase or stock container depending on the selection
    /// </summary>
    protected void _UpdateContainersVisibility()
    {
        // Update info container
        if (m_controlManager.SelectionIndex >= 0 && m_controlManager.SelectionIndex < Count)
        {
            // The subclass fills the info container before it is shown.
            OnDisplayInfoContainer();
            m_infoContainer.SetActive(true);
            m_purchaseContainer.SetActive(false);
            m_stockContainer.gameObject.SetActive(false);
        }
        // Update purchase container
        else if (m_controlManager.SelectionIndex == Count) 
        {
            // The purchase panel opens only once the plus button has left Idle.
            m_purchaseContainer.SetActive(m_plusButton.Phase > TogglePhase.Idle);
            m_infoContainer.SetActive(false);
            m_stockContainer.gameObject.SetActive(false);
        }
        // Update the stock display
        else
        {
            // No selection (for instance -1): fall back to the stock view.
            m_purchaseContainer.SetActive(false);
            m_infoContainer.SetActive(false);

            // Hide if user has unlimited cards
            StateInGame inGameState = Game.Instance.FSM.CurrState as StateInGame;
            // The as-cast yields null outside StateInGame, so in other states the stock display
            // stays visible.
            if (inGameState != null && inGameState.hasUnlimitedCards)
            {
                m_stockContainer.gameObject.SetActive(false);
            } 
            else if (!m_stockContainer.gameObject.activeSelf)
            {
                // Activating it runs OptionStockDisplay.OnEnable, which refreshes the label; an
                // already-active one is refreshed explicitly below.
                m_stockContainer.gameObject.SetActive(true);
            }
            else 
            {
                m_stockContainer.Refresh();
            }
        }
    }

    #endregion Graphical_Updates

    //=== PRIVATE OR PROTECTED FUNCTIONS ===//

    #region Utils

    /// <summary>
    /// Get button index corresponding
    /// </summary>
    /// <param name="toggle"></param>
    /// <returns></returns>
    protected int _GetToggleIndex(ToggleScaleWithLabel toggle) {
        // Only the first Count buttons are searched, so a button at index Count or higher maps to
        // -1.
        if (toggle == null) return -1;
        if (toggle == m_plusButton) return Count;
        for (int i = 0; i < Count; ++i) {
            if (m_eltsButtons[i] == toggle) return i;
        }
        return -1;
    }

    #endregion Utils
}
