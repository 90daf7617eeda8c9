/*
 * Purchase-confirmation popup that shows a text bubble describing a boat option when its button is
 * pressed. After the base show finishes, it sets the unlimited-cards label from the current race
 * info, waits a realtime delay and then opens the bubble for the default option. OnBtnOptionClick
 * takes the option type from the button's GameObject name, chooses localized text for it, and
 * places the bubble on the button's row with the arrow at the button's x. Pressing the same button
 * again, any left click outside the option buttons, or a reset hides the bubble and clears the
 * selected button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine.UI;
using System;

public class OverlayPopupFullpackPurchaseConfirm: OverlayPopupBase
{
    #region FIELDS
    [Header("Setup")]
    [SerializeField] private ButtonScaleOnMouse m_defaultOptionSelected;
    [SerializeField] private GameObject unlimitedCardLabel;

    [Header("Option")]
    [SerializeField] private ButtonScaleOnMouse[] m_optionsButtons;

    [Header("Bubble")]
    [SerializeField] private RectTransform m_bubbleTransform;
    [SerializeField] private RectTransform m_bubbleArrowTransform;
    [SerializeField] private Text m_bubbleText;

    /// <summary>
    /// Button whose text the bubble currently shows; compared on each click so a second press on
    /// the same button closes the bubble.
    /// </summary>
    private ButtonScaleOnMouse m_currSelectedBtn;
    /// <summary>
    /// Waited with WaitForSecondsRealtime, so the delay runs even when Time.timeScale is zero.
    /// </summary>
    [SerializeField] private float m_defaultOptionDelayS = 1f;

    private bool _isPointerOnBtn
    {
        get
        {
            ButtonScaleOnMouse _btn;
            for (int i = 0; i < m_optionsButtons.Length; ++i)
            {
                _btn = m_optionsButtons[i];
                if (_btn == null)
                    continue;  

                // The hit test uses each button's first child RectTransform, so every non-null
                // option button needs at least one child.
                if (RectTransformUtility.RectangleContainsScreenPoint(_btn.transform.GetChild(0).GetComponent<RectTransform>(), Input.mousePosition))
                    return true;
            }
            return false;
        }
    }

    #endregion FIELDS

    #region UNITY LIFECYCLE

    private void Update()
    {
        if (!IsShown)
            return;
        // GetMouseButtonDown is only true on the frame of the press, so holding the button does
        // not keep hiding the bubble.
        bool _mouseDown = Input.GetMouseButtonDown(0);
        if (_mouseDown && !_isPointerOnBtn)
            HideBubble();

        return;
    }

    #endregion UNITY LIFECYCLE

    #region OVERRIDES
    protected override IEnumerator _Show(Action callback = null, object data = null)
    {
        yield return base._Show(callback, data);

        if (unlimitedCardLabel != null)
        {
            // Switched off first so it stays hidden when the current state is not a StateInGame.
            unlimitedCardLabel.SetActive(false);
            StateInGame _stateInGame = Game.Instance.FSM.CurrState as StateInGame;
            if (_stateInGame != null)
            {
                unlimitedCardLabel.SetActive(_stateInGame.RaceInfos.unlimitedCards);
            }
        }

        if (m_defaultOptionSelected != null)
        {
            yield return new WaitForSecondsRealtime(m_defaultOptionDelayS);
            // Opens the bubble for the default option after the delay, as if that button had been
            // pressed.
            OnBtnOptionClick(m_defaultOptionSelected);
        }
    }

    public void HideBubble()
    {
        m_bubbleTransform.gameObject.SetActive(false);
        m_currSelectedBtn = null;
    }


    public void OnBtnOptionClick(ButtonScaleOnMouse btn)
    {
        Game _game = Game.Instance;
        Localizator _localizator = _game != null ? _game.Localizator : null;
        if (_localizator == null)
        {
            HideBubble();
            return;
        }
        if (m_bubbleTransform.gameObject.activeSelf && m_currSelectedBtn == btn)
        {
            HideBubble();
            return;
        }

        BoatOptionType _type = BoatOptionType.NONE;
        // The button's GameObject name must name a BoatOptionType member; if parsing fails, the
        // bubble is hidden.
        if (!EnumExtensions.TryParse<BoatOptionType>(_type, btn.name, out _type))
        {
            HideBubble();
            return;
        }

        string _txt = null;
        if (_type == BoatOptionType.skin)
        {
            PlayerManager _playerManager = _game.PlayerManager;
            RaceLegInfosDetails? _raceLegInfosDetails = _playerManager != null ? _playerManager.GetCurrentRaceLegInfoDetails() : null;
            int _discountCredits;
            // A positive skin discount is put into the discount text, for example 200 credits
            // fills its placeholder with 200; zero or missing leg details use the generic text.
            if (_raceLegInfosDetails != null && (_discountCredits = _raceLegInfosDetails.Value.FullpackSkinDiscountCredits) > 0)
                _txt = string.Format(_localizator.GetLoc("vro.app.store.PurchaseConfirmFullPackOptionSkinDiscount", string.Empty), _discountCredits);
            else
                _txt = _localizator.GetLoc("vro.app.store.PurchaseConfirmFullPackOptionSkinGeneric", string.Empty);
        }
        else if (_type == BoatOptionType.radio)
        {
            _txt = _localizator.GetLoc("vro.app.information.RadioWarningMobile", string.Empty);
            if (!GameSparksManager.IsPlayerRegistered)
            {
                string _loc = _localizator.GetLoc("vro.app.information.RadioWarningNotLogged", string.Empty);
                // Unregistered players get the extra note in italics after a blank line below the
                // radio warning.
                if (!string.IsNullOrEmpty(_loc))
                    _txt = string.Format("{0}\n\n<i>{1}</i>", _txt, _loc);
            }
        }
        else
            _txt = _localizator.GetLoc(string.Format("vro.app.store.{0}_desc2", _type.ToString().ToLower()), string.Empty);
        
        if (string.IsNullOrEmpty(_txt))
        {
            HideBubble();
            return;
        }

        m_bubbleText.text = _txt;
        m_currSelectedBtn = btn;


        m_bubbleTransform.gameObject.SetActive(false);
        Vector2 _brandAnchoredPos = btn.GetComponent<RectTransform>().anchoredPosition;
        // The bubble takes the button's y and keeps its own x, while the arrow takes the button's
        // x; a button at (120, -40) puts the bubble at y -40 and the arrow at x 120.
        m_bubbleTransform.anchoredPosition = new Vector2(m_bubbleTransform.anchoredPosition.x, _brandAnchoredPos.y);
        m_bubbleArrowTransform.anchoredPosition = new Vector2(_brandAnchoredPos.x, m_bubbleArrowTransform.anchoredPosition.y);
        m_bubbleTransform.gameObject.SetActive(true);
    }

    protected override void _Reset()
    {
        base._Reset();

        HideBubble();
    }
    #endregion OVERRIDES

    #region PUBLIC METHODS

    #endregion PUBLIC METHODS
}
