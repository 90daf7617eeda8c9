/*
 * Information popup with an opt-in toggle; its texts and result callback follow the same rules as
 * the generic info popup. The OK button is always shown, and cancel appears for any layout after
 * OKOnly. Every close, through OK or Close, runs MakeRequest after the popup closes. When the
 * toggle is on, MakeRequest reminds unregistered players to register and then logs an opt-in event
 * for the current race and leg. The event is sent only when the FSM's current state is a
 * StateInGame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameSparks.Api.Requests;

public class OverlayPopupJustEnteredWithOptin: OverlayPopupBase
{
    #region FIELDS
    [SerializeField] private Text m_labelTitle;
    [SerializeField] private Text m_labelMain;
    [SerializeField] private Text m_labelSecondary;

    [SerializeField] private GameObject m_buttonsContainer;
    [SerializeField] private ButtonScaleOnMouse m_buttonOk;
    [SerializeField] private ButtonScaleOnMouse m_buttonCancel;
    [SerializeField] private ButtonScaleOnMouse m_buttonClose;
    /// <summary>
    /// Read only when the popup closes; leaving it off means no opt-in event is sent.
    /// </summary>
    [SerializeField] private Toggle m_toggleOptIn;

    private PopupInfoParams _Data
    {
        get { return (PopupInfoParams)Data; }
    }
    #endregion FIELDS

    #region OVERRIDES
    protected override IEnumerator _Setup(object data)
    {
        yield return base._Setup(data);

        PopupInfoParams _infoParams = _Data;

        m_buttonsContainer.SetActive(_infoParams.ButtonsOption > PopupInfoOptionButtons.None);
        m_buttonOk.gameObject.SetActive(true);
        // Cancel shows for any layout after OKOnly in enum order.
        m_buttonCancel.gameObject.SetActive(_infoParams.ButtonsOption > PopupInfoOptionButtons.OKOnly);
        m_buttonOk.AddClickListener(_OnBtnOkClicked);
        // Cancel goes through Close, which also runs MakeRequest, so a checked toggle is sent
        // whichever button is pressed.
        m_buttonCancel.AddClickListener(Close);

        Game _game = Game.Instance;
        Localizator _localizator = _game != null ? _game.Localizator : null;

        m_labelTitle.text = _localizator != null ? _localizator.GetLoc(_infoParams.TitleLocalizationTag, _infoParams.TitleDefault) : _infoParams.TitleDefault;
        if (_infoParams.TitleReplacements != null && _infoParams.TitleReplacements.Length > 0)
        {
            m_labelTitle.text = string.Format(m_labelTitle.text, _infoParams.TitleReplacements);
        }
        m_labelMain.text = _localizator != null ? _localizator.GetLoc(_infoParams.MainTextLocalizationTag, _infoParams.MainTextDefault) : _infoParams.MainTextDefault;
        if (_infoParams.MainReplacements != null && _infoParams.MainReplacements.Length > 0)
        {
            m_labelMain.text = string.Format(m_labelMain.text, _infoParams.MainReplacements);
        }
        m_labelSecondary.text = _localizator != null ? _localizator.GetLoc(_infoParams.SecondaryTextLocalizationTag, _infoParams.SecondaryTextDefault) : _infoParams.SecondaryTextDefault;
        if (_infoParams.SecondaryReplacements != null && _infoParams.SecondaryReplacements.Length > 0)
        {
            m_labelSecondary.text = string.Format(m_labelSecondary.text, _infoParams.SecondaryReplacements);
        }


        m_labelMain.gameObject.SetActive(!string.IsNullOrEmpty(m_labelMain.text));
        m_labelSecondary.gameObject.SetActive(!string.IsNullOrEmpty(m_labelSecondary.text));
        m_labelMain.alignment = m_labelSecondary.gameObject.activeSelf ? TextAnchor.LowerCenter : TextAnchor.MiddleCenter;

        if (_infoParams.error && SoundsManager.Instance != null)
        {
            SoundsManager.Instance.TryPlaySound(SoundAction.menuErrorBackReturn);
        }
    }

    protected override void _Reset()
    {
        base._Reset();
        m_buttonOk.RemoveAllClickListeners();
        m_buttonCancel.RemoveAllClickListeners();
        m_labelTitle.text = null;
        m_labelMain.text = null;
        m_labelSecondary.text = null;
        m_labelSecondary.gameObject.SetActive(false);
    }

    private void _OnBtnOkClicked()
    {
        PopupInfoParams _params = _Data;
        // The base Close is called directly so MakeRequest and the callback each run once, not a
        // second time through this class's Close.
        base.Close();
        MakeRequest();
        if (_params.Callback != null)
            _params.Callback(true);
    }

    public override void Close()
    {
        PopupInfoParams _params = _Data;
        base.Close();
        MakeRequest();

        if (_params.Callback != null)
            _params.Callback(_params.ButtonsOption != PopupInfoOptionButtons.OKAndCancel);
    }

    private void MakeRequest()
    {
        if (!m_toggleOptIn.isOn)
            return;

        // The reminder does not stop the request; an unregistered player still has the event
        // logged below.
        if (!Game.Instance.PlayerDetails.IsRegistered)
        {
            Localizator _localizator = Game.Instance.Localizator;
            // Only the default texts are set, with their localized strings; the tags and
            // replacement arrays stay null, which the generic popup's setup checks for before
            // formatting.
            PopupInfoParams _infoParams = new PopupInfoParams
            {
                TitleDefault = _localizator.GetLoc("vro.app.user.optInUnregisteredTitle", "Registering reminder"),
                MainTextDefault = _localizator.GetLoc("vro.app.user.optInUnregisteredDesc", "You asked to receive news about the real race, but you are not registered.\nYou will have to register a mail adress if you want to receive this service.\nIt will also give you access to other advantages and a credit gift."),
                ButtonsOption = PopupInfoOptionButtons.OKOnly
            };
            Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("PopupInfoGeneric", _infoParams);
        }
        Game _game = Game.Instance;
        FSM _fsm = _game != null ? _game.FSM : null;
        StateInGame _stateInGame;
        // Without a current StateInGame there is no race id or leg, so nothing is sent.
        if ((_stateInGame = _fsm != null ? _fsm.CurrState as StateInGame : null) == null)
        {
            return;
        }
        new LogEventRequest()
            .SetEventKey("User_SetOrganizerOptin")
            .SetEventAttribute("raceId", _stateInGame.RaceInfos.raceId)
            .SetEventAttribute("legNum", _stateInGame.RaceInfos.legNum > 1 ? _stateInGame.RaceInfos.legNum : 1)
            .SetEventAttribute("optin", 1)
            .Send(response =>
        {
            if (response != null && (!response.HasErrors))
                Debug.Log("answer optin ok");
            else
                Debug.LogError("answer optin fail, error " + response.Errors.JSON);
        });
    }

    #endregion OVERRIDES
}
