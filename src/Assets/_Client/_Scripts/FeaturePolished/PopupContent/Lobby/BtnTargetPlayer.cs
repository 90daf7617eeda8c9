/*
 * Button inside a player-info popup that targets the described player on the race map. Setup
 * stores a boat state, optionally from a user card whose display name is kept, and enables the
 * button only for a valid, non-stealth state of another player. A click adds that player as an
 * opponent if unknown, resets their boat and centres the map on them. When the parent popup is not
 * the world map's own one, it transfers the popup data there, and _OnDataTransfered then closes
 * ranking and controls popups and points at the player.
 */
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[RequireComponent(typeof(ButtonScaleOnMouse))]
public class BtnTargetPlayer : MonoBehaviour
{
    /// <summary>
    /// The popup that holds this button; its data is the source of the transfer in _OnClick.
    /// </summary>
    [SerializeField]
    private PlayerInfosPopupManager m_parentPlayerInfosPopup = null;

    private ButtonScaleOnMouse m_button = null;

    /// <summary>
    /// Read by IsSetup, the click handler and the transfer callback; null until Setup and again
    /// after Clear.
    /// </summary>
    public DataBoatState CurrentBoatState { get; private set; }

    private string m_userDisplayName;

    /// <summary>
    /// True only when a state is set, reports valid and is not stealth; it gates enabling, the
    /// click and the transfer callback.
    /// </summary>
    public bool IsSetup
    {
        get
        {
            return
                CurrentBoatState != null &&
                CurrentBoatState.IsValid &&
                !IsStealth;
        }
    }

    /// <summary>
    /// Player is in stealth mode if pos and heading are not initialized (NaN or 0)
    /// </summary>
    private bool IsStealth
    {
        get
        {
            // All three values must be NaN or zero: lat 0, lon 12.5, heading 0 is not stealth
            // because the longitude is set.
            return
                (float.IsNaN(CurrentBoatState.pos.lat) || CurrentBoatState.pos.lat == 0) &&
                (float.IsNaN(CurrentBoatState.pos.lon) || CurrentBoatState.pos.lon == 0) &&
                (float.IsNaN(CurrentBoatState.heading) || CurrentBoatState.heading == 0);
        }
    }

    private ButtonScaleOnMouse _Button
    {
        get
        {
            if (m_button == null)
            {
                m_button = gameObject.GetComponent<ButtonScaleOnMouse>();
            }

            return m_button;
        }
    }

    private void OnEnable()
    {
        // _CheckState deactivates the object outside an in-game state, so no listener is added
        // then.
        if (!_CheckState())
        {
            return;
        }
        _Button.AddClickListener(_OnClick);
        _Button.IsEnabled = IsSetup;
    }

    private void OnDisable()
    {
        // Removing every listener here keeps OnEnable from registering _OnClick twice after a
        // disable and re-enable.
        _Button.RemoveAllClickListeners();
    }

    public bool Setup(ResponseGetUserCard responseGetUserCard)
    {
        // The display name is kept so a later click can name the player when adding them to the
        // players manager.
        m_userDisplayName = responseGetUserCard != null ? responseGetUserCard.displayName : null;

        return Setup(responseGetUserCard != null ? responseGetUserCard.ToBoatState() : null);
    }

    public bool Setup(DataBoatState boatState)
    {
        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? game.PlayersManager : null;

        // Stored before the null check, so a null state clears the previous one and returns false
        // without touching the button.
        CurrentBoatState = boatState;

        if (boatState == null)
        {
            return false;
        }

        if (IsSetup)
        {
            PlayerMe me = playersManager != null ? playersManager.Me : null;

            if (me != null)
            {
                // A target without an asset bundle borrows the local boat's bundle, and its race
                // id and leg number are overwritten with the local player's so it matches the
                // current leg.
                if (me.BoatState != null)
                {
                    if (string.IsNullOrEmpty(CurrentBoatState.boat.assetBundle))
                    {
                        CurrentBoatState.boat.assetBundle = me.BoatState.boat.assetBundle;
                    }

                    CurrentBoatState._id.race_id = me.BoatState._id.race_id;
                    CurrentBoatState._id.leg_num = me.BoatState._id.leg_num;
                }
            }

            _Button.IsEnabled = true;
        }
        else
        {
            _Button.IsEnabled = false;
        }

        // True only when enabled, in an in-game state and not the local player; for the local
        // player the object is hidden and false returned.
        bool isEnabled = _Button.IsEnabled && _CheckState();
        if (isEnabled)
        {
            PlayerBase player = playersManager != null ? playersManager.GetById(CurrentBoatState._id.user_id) : null;
            if (player != null && player.IsMe)
            {
                gameObject.SetActive(false);
                isEnabled = false;
            }
        }

        return isEnabled;
    }

    public void Clear()
    {
        CurrentBoatState = null;
        _Button.IsEnabled = false;
        m_userDisplayName = null;
    }

    private void _OnClick()
    {
        if (!IsSetup)
        {
            Debug.LogError("[BtnTargetPlayer][_OnClick] Could not add player as the button is not properly setup".ColorTo("ff4000ff"), this);
            return;
        }

        Game game = Game.Instance;
        PlayersManager playersManager = game != null ? game.PlayersManager : null;
        if(playersManager == null)
        {
            Debug.LogError("[BtnTargetPlayer][_OnClick] Could not add player as the playersManager could not be found".ColorTo("ff4000ff"), this);
            return;
        }

        FSM fsm = game.FSM;
        StateInGame stateInGame = _GetStateInGame(fsm);
        if (stateInGame == null)
        {
            Debug.LogError("[BtnTargetPlayer][_OnClick] Could not add player as the current FSM's state is wrong".ColorTo("ff4000ff"), this);
            return;
        }

        // A state before waiting is raised to waiting before the player is added or reset.
        if (CurrentBoatState.state < StateInRace.waiting)
        {
            CurrentBoatState.state = StateInRace.waiting;
        }
        // Every shown social popup found by tag is closed before the map is moved.
        if (Singleton<LobbyPopupManager>.Instance.IsPopupOpen<OverlayPopupSocial>("PopupSocial"))
        {
            GameObject[] tab = GameObject.FindGameObjectsWithTag("PopupSocial");
            foreach (var item in tab)
            {
                if (item.GetComponent<OverlayPopupSocial>() && item.GetComponent<OverlayPopupSocial>().IsShown)
                    item.GetComponent<OverlayPopupSocial>().Close();
            }
        }
        // 1. Add player to the players manager
        string id = CurrentBoatState._id.user_id;
        PlayerBase player = playersManager.GetById(id);
        if (player == null)
        {
            // Unknown users are added as opponents under the card's display name, which is null
            // when set up from a boat state alone.
            player = playersManager.Add(CurrentBoatState, PlayerType.Opponent, null, m_userDisplayName);
        }
        else if (player.IsMe)
        {
            // Make sure we never add ourselves as a player to target
            return;
        }

        // 2. Move player to desired position
        if (stateInGame != null)
        {
            // Add Player to GameObject 3D
            stateInGame.ResetBoatByUser(player, true, 0f, false);

            // Center map on player's position
            MapDisplayGrid mapDisplay = stateInGame.MapDisplay;
            if (mapDisplay != null)
            {
                mapDisplay.CenterOnPosition(player.Latitude, player.Longitude);
                mapDisplay.toggleBoatVisibility.OnAllBoatClick();
            }
            
            // With no world map inputs, or when this button already sits in the world map's popup,
            // the click ends here without a transfer.
            WorldMapInputs worldMapInputs = FindObjectOfType<WorldMapInputs>();
            if (worldMapInputs == null || m_parentPlayerInfosPopup == worldMapInputs.PlayerInfosPopup)
            {
                // m_parentPlayerInfosPopup is fYI the displayed PlayerInfosPopup, no need to transfer values everywhere
                return;
            }

            // The source data takes the target's id before the transfer, and the button stays
            // disabled during it so it cannot be clicked again.
            if (m_parentPlayerInfosPopup.Data != null)
            {
                m_parentPlayerInfosPopup.Data.Id = CurrentBoatState._id.user_id;
            }
            _Button.IsEnabled = false;
            PlayerInfosPopupManager.TransferData(_OnDataTransfered, m_parentPlayerInfosPopup, worldMapInputs.PlayerInfosPopup, true, false);
        }
    }

    /// <summary>
    /// Callback of TransferData: closes the ranking, records and main controls popups, then, if
    /// still set up, highlights and points at the targeted player on the race course.
    /// </summary>
    void  _OnDataTransfered()
    {
        Singleton<LobbyPopupManager>.Instance.ClosePopup<OverlayPopupRanking>("PopupRanking");
        Singleton<LobbyPopupManager>.Instance.ClosePopup<OverlayPopupRankingRecords>("PopupRankingRecords");
        Singleton<ControlsPopupManager>.Instance.MainControlsPopup.Close();

        if (!IsSetup)
        {
            return;
        }

        Game game = Game.Instance;
        FSM fsm = game != null ? game.FSM : null;
        StateInGame stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
        RaceCourseDisplayManager raceCourse = stateInGame != null ? stateInGame.RaceCourseDisplayManager : null;
        PlayersManager playersManager = game != null ? game.PlayersManager : null;

        // Point player on map
        if (raceCourse != null && playersManager != null)
        {
            PlayerBase player;

            player = playersManager.GetById(CurrentBoatState._id.user_id);

            if (player != null)
            {
                raceCourse.OnUserTouched(player, true);
                raceCourse.PointUser(player);
            }
        }
    }

    private StateInGame _GetStateInGame(FSM fsm)
    {
        StateInGame stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
        return stateInGame;
    }

    private bool _CheckState()
    {
        Game game = Game.Instance;
        FSM fsm = game != null ? game.FSM : null;
        StateInGame stateInGame = _GetStateInGame(fsm);
        // Side effect: the object is deactivated outside an in-game state and reactivated inside
        // one; the return value is that active flag.
        gameObject.SetActive(stateInGame != null);
        return gameObject.activeSelf;
    }
}
