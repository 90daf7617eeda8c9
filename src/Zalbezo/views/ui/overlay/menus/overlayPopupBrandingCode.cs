/*
 * Lets a player enter a partner code, checks it with the server, and then registers it for the
 * current race and leg. On success it writes the returned boat state, any partner credits and the
 * branding fields into the in-game race data. _Setup clears the input and wires a listener that
 * enables the check button only while there is text and no code has been accepted yet.
 * OnValidatePartnerCode sends the check, and OnResponsePartnerCode stores the check result before
 * it starts the add request. OnResponseAddPartnerCode then reads that stored result, so the add
 * step depends on a successful check having run first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Services.GameSparks;

public class OverlayPopupBrandingCode: OverlayPopupBase
{
    #region FIELDS
    [SerializeField]
    private ButtonScaleOnMouse m_btnCheckCodePartner;
    [SerializeField]
    private InputField m_inputfieldPartner;
    /// <summary>
    /// Result of the last successful check; OnResponseAddPartnerCode reads its credits and branding
    /// fields, so it must be set before the add request is sent.
    /// </summary>
    private ResponseCheckPartnerCode dataPartnerCode;
    /// <summary>
    /// Once true, the input listener keeps the check button disabled whatever is typed; it goes
    /// back to false on a failed check or in _Setup when the player has a boat state.
    /// </summary>
    private bool partnerCodeValidated;
    private StateInGame stateInGame;
    private ResponseGetBoatState _CurrentBoatState {
        get { return _RaceData.CurrentBoatState; }
    }
    private EnterRaceData _RaceData {
        get { return _State.EnterRaceData; }
    }
    /// <summary>
    /// Resolved lazily from the FSM's current state and cached; stays null when that state is not a
    /// StateInGame, and _RaceData and _CurrentBoatState need it to be non-null.
    /// </summary>
    private StateInGame _State {
        get {
            // The lookup only runs while the cache is null, so a state found once is kept even if
            // the FSM later changes state.
            if (stateInGame == null)
            {
                Game _game = Game.Instance;
                FSM _fsm = _game != null ? _game.FSM : null;
                stateInGame = _fsm != null ? _fsm.CurrState as StateInGame : null;
            }

            return stateInGame;
        }
    }

    #endregion FIELDS

    #region UNITY LIFECYCLE

    #endregion UNITY LIFECYCLE

    #region OVERRIDES

    protected override IEnumerator _Setup(object data = null)
    {
        m_btnCheckCodePartner.IsEnabled = false;
        m_inputfieldPartner.text = string.Empty;
        m_inputfieldPartner.onValueChanged.AddListener((string newCode) =>
        {
            // For example, typing "a" before any code is accepted enables the button; clearing the
            // field, or typing after a code is accepted, disables it.
            if (newCode != null && newCode.Length > 0 && !partnerCodeValidated)
            {
                m_btnCheckCodePartner.IsEnabled = true;
            }
            else
            {
                m_btnCheckCodePartner.IsEnabled = false;
            }
        });

        if (Game.Instance.PlayersManager != null && Game.Instance.PlayersManager.Me.BoatState != null)
        {
            partnerCodeValidated = false;
            m_inputfieldPartner.text = null;
            m_inputfieldPartner.interactable = true;
        }
        // _Setup is not an iterator itself: the steps above run at once and the base class's
        // enumerator is handed back to the caller.
        return base._Setup(data);
    }

    public void OnValidatePartnerCode()
    {
        // An empty field does nothing; an unregistered player gets the field cleared and the guest
        // branding popup instead of a server call.
        if (!string.IsNullOrEmpty(m_inputfieldPartner.text))
        {
            if (!GameSparksManager.IsPlayerRegistered)
            {
                m_inputfieldPartner.text = string.Empty;

                LobbyPopupManager _lobbyPopupManager = Singleton<LobbyPopupManager>.Instance;
                if (_lobbyPopupManager != null)
                {
                    _lobbyPopupManager.OpenPopupByTag("PopupGuestBranding");
                }
            }
            else
            {
                if (Game.Instance.FSM != null)
                {
                    // The same handler is passed three times, so every outcome of the call lands
                    // in OnResponsePartnerCode; the code is trimmed and lowercased, so " AbC " is
                    // sent as "abc".
                    Game.Instance.GameSparksManager.CheckPartnerCode(
                        OnResponsePartnerCode,
                        Game.Instance.FSM.CurrState.RaceInfos.raceId,
                        m_inputfieldPartner.text.Trim().ToLower(),
                        OnResponsePartnerCode,
                        OnResponsePartnerCode
                    );
                }
            }
        }
    }

    private void OnResponsePartnerCode(ResponseCheckPartnerCode response)
    {
        // Any failure clears the validated flag; the error popup only appears when a response
        // exists and its error is not the RC kind.
        if (response == null || response.HasGSErrors || response.HasRCError)
        {
            Debug.LogError("Error while recieving ResponseCheckPartnerCode");
            partnerCodeValidated = false;
            if (response != null && !response.HasRCError)
            {
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", null, response.ErrorMessageClean, true));
            }
        }
        else
        {
            // Stored before the add call, because the add response needs the credits and branding
            // from this check.
            dataPartnerCode = response;
            Game.Instance.GameSparksManager.AddPartnerCode(
                OnResponseAddPartnerCode,
                Game.Instance.FSM.CurrState.RaceInfos.raceId,
                Game.Instance.FSM.CurrState.RaceInfos.legNum,
                m_inputfieldPartner.text.Trim().ToLower(),
                OnResponseAddPartnerCode,
                OnResponseAddPartnerCode
            );
        }
    }

    private void OnResponseAddPartnerCode(ResponseAddPartnerCode response)
    {
        if (response == null || response.HasGSErrors || response.HasRCError)
        {
            Debug.LogError("There was a problem while recieving response for AddPartnerCode");
            if (response != null && !response.HasRCError)
            {
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", null, response.ErrorMessageClean, true));
            }
        }
        else
        {
            // Without a boat state in the response nothing is applied and the popup stays open.
            if (response.boatState != null)
            {
                // A fresh EnterRaceData is only kept when the current state is not a StateInGame;
                // otherwise the live race data of that state is edited.
                EnterRaceData _raceData = new EnterRaceData();
                if (Game.Instance.FSM.CurrState is StateInGame)
                {
                    StateInGame _stateInGame = (StateInGame)Game.Instance.FSM.CurrState;
                    _raceData = _stateInGame.EnterRaceData;
                }
                if (dataPartnerCode != null && dataPartnerCode.partnerCredits != null)
                {
                    // Partner credits are added on top of the existing free credits, for example
                    // 10 free credits and 5 partner credits give 15.
                    _raceData.CurrentBoatState.FreeCredits += (int)dataPartnerCode.partnerCredits;
                }

                Game.Instance.PlayersManager.Me.BoatState = response.boatState;

                _raceData.CurrentBoatState.boatState = response.boatState;
                _raceData.RaceInfos.branding.name = dataPartnerCode.branding_name;
                _raceData.RaceInfos.branding.id = dataPartnerCode.branding_id;
                _raceData.RaceInfos.branding.parent = dataPartnerCode.branding_parent;
                _raceData.RaceInfos.branding.ranking = dataPartnerCode.ranking;

                // Shows the result popup with the check data, locks the input and button, marks
                // the code as accepted, then closes this popup.
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupPartnerCode", dataPartnerCode);
                m_inputfieldPartner.interactable = false;
                m_btnCheckCodePartner.IsEnabled = false;
                partnerCodeValidated = true;

                Close();
            }
        }
    }

    #endregion OVERRIDES

    #region PUBLIC METHODS

    #endregion PUBLIC METHODS
}
