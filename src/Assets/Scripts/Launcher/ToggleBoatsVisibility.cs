/*
 * Drives three toggles that choose which boat groups show: all, friends only, or self only. Each
 * click handler sets the active state of the two boat containers, highlights its own toggle,
 * records the choice in m_previousState, and calls ForceUpdateAll on the current in-game state
 * when there is one. Turning IsEnabled off idles and locks all three toggles. Turning it back on
 * unlocks them and replays the last recorded choice.
 */
using UnityEngine;

public class ToggleBoatsVisibility : Singleton<ToggleBoatsVisibility> {
    public enum State {
        All,
        Friends,
        Self
    }

    [SerializeField]
    private ToggleScaleWithIcon m_Alltoggle;
    [SerializeField]
    private ToggleScaleWithIcon m_Friendtoggle;
    [SerializeField]
    private ToggleScaleWithIcon m_Selftoggle;
    [SerializeField]
    private GameObject m_boatContainerOthers;
    [SerializeField]
    private GameObject m_boatContainerFriends;

    /// <summary>
    /// This lets re-enabling restore the same filter. Its default, All, matches what Start applies.
    /// </summary>
    private State m_previousState;

    /// <summary>
    /// Null when there is no game, no state machine, or the current state is not a StateInGame, so
    /// every caller checks it.
    /// </summary>
    private StateInGame _StateInGame {
        get {
            if(Game.Instance == null) {
                return null;
            }

            if(Game.Instance.FSM == null) {
                return null;
            }

            return Game.Instance.FSM.CurrState as StateInGame;
        }
    }

    private bool m_isEnabled = true;
    public bool IsEnabled {
        get { return m_isEnabled; }
        set {
            // The early return stops repeated sets from replaying a click handler.
            if (m_isEnabled == value) {
                return;
            }

            m_isEnabled = value;
            if (!value) {
                m_Alltoggle.SetPhase(TogglePhase.Idle);
                m_Friendtoggle.SetPhase(TogglePhase.Idle);
                m_Selftoggle.SetPhase(TogglePhase.Idle);

                m_Alltoggle.IsEnabled = false;
                m_Friendtoggle.IsEnabled = false;
                m_Selftoggle.IsEnabled = false;
                return;
            }

            m_Alltoggle.IsEnabled = true;
            m_Friendtoggle.IsEnabled = true;
            m_Selftoggle.IsEnabled = true;

            // Example: if the toggles were disabled while Friends was chosen, re-enabling calls
            // OnFriendBoatClick, which turns the others container off again.
            if (m_previousState == State.Friends) {
                OnFriendBoatClick();
                return;
            }

            if (m_previousState == State.Self) {
                OnSelfBoatClick();
                return;
            }

            OnAllBoatClick();
        }
    }

    private void Start() {
        OnAllBoatClick();
    }

    public void OnAllBoatClick() {
        var stateInGame = _StateInGame;

        // All: both containers are active.
        m_boatContainerOthers.SetActive(true);
        m_boatContainerFriends.SetActive(true);

        m_Alltoggle.SetPhase(TogglePhase.Phase1);
        m_Friendtoggle.SetPhase(TogglePhase.Idle);
        m_Selftoggle.SetPhase(TogglePhase.Idle);

        m_previousState = State.All;

        if (stateInGame != null) {
            stateInGame.ForceUpdateAll(0f);
        }
    }

    public void OnFriendBoatClick() {
        var stateInGame = _StateInGame;

        // Friends: only the friends container stays active.
        m_boatContainerOthers.SetActive(false);
        m_boatContainerFriends.SetActive(true);

        m_Alltoggle.SetPhase(TogglePhase.Idle);
        m_Friendtoggle.SetPhase(TogglePhase.Phase1);
        m_Selftoggle.SetPhase(TogglePhase.Idle);

        m_previousState = State.Friends;

        if (stateInGame != null) {
            stateInGame.ForceUpdateAll(0f);
        }
    }

    public void OnSelfBoatClick() {
        var stateInGame = _StateInGame;

        // Self: both containers are turned off.
        m_boatContainerOthers.SetActive(false);
        m_boatContainerFriends.SetActive(false);

        m_Alltoggle.SetPhase(TogglePhase.Idle);
        m_Friendtoggle.SetPhase(TogglePhase.Idle);
        m_Selftoggle.SetPhase(TogglePhase.Phase1);

        m_previousState = State.Self;

        if(stateInGame != null) {
            stateInGame.ForceUpdateAll(0f);
        }
    }

    /// <summary>
    /// Resets the race course display's selected players. It does nothing outside StateInGame or
    /// when the display manager is null.
    /// </summary>
    public void ResetBoatTracks() {
        var stateInGame = _StateInGame;

        if(stateInGame != null && stateInGame.RaceCourseDisplayManager != null) {
            stateInGame.RaceCourseDisplayManager.ResetCurrentSelectedPlayers();
        }
    }
}
