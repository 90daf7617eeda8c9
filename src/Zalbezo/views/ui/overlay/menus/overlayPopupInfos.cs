/*
 * Shows a generic information popup from a PopupInfoParams value. That value carries three texts
 * as localization tags with defaults and format replacements, plus the button layout, an error
 * flag and a result callback. On setup it localizes each text, falling back to the default when
 * there is no Localizator, formats it, hides empty labels and shows buttons according to
 * ButtonsOption. The OK and custom buttons report true to the callback. Close, which the cancel
 * button also uses, reports false only for the OK-and-cancel layout. _Reset removes the click
 * listeners added during setup, so setting up again does not stack them.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public struct PopupInfoParams
{
    /// <summary>
    /// When set, setup plays the menu error sound if a SoundsManager exists.
    /// </summary>
    public bool error;
    public string TitleLocalizationTag;
    public string TitleDefault;
    /// <summary>
    /// Arguments for string.Format on the title; an empty array skips formatting, so braces in the
    /// text stay as written.
    /// </summary>
    public string[] TitleReplacements;

    public string MainTextLocalizationTag;
    public string MainTextDefault;
    public string[] MainReplacements;

    public string SecondaryTextLocalizationTag;
    public string SecondaryTextDefault;
    public string[] SecondaryReplacements;

    public PopupInfoOptionButtons ButtonsOption;
    /// <summary>
    /// Called once when the popup closes: true from the OK or custom button, and from Close unless
    /// the layout is OKAndCancel.
    /// </summary>
    public Action<bool> Callback;

    /// <summary>
    /// Leaves all three replacement arrays empty, so no text is passed through string.Format.
    /// </summary>
    public PopupInfoParams(PopupInfoOptionButtons buttonsOption,
        string titleLocalizationTag, string titleDefault,
        string mainTextLocalizationTag, string mainTextDefault,
        bool _error = false,
        string secondaryTextLocalizationTag = null, string secondaryTextDefault = null,
        Action<bool> callback = null
    ) {
        TitleLocalizationTag = titleLocalizationTag;
        MainTextLocalizationTag = mainTextLocalizationTag;
        SecondaryTextLocalizationTag = secondaryTextLocalizationTag;

        TitleDefault = titleDefault;
        MainTextDefault = mainTextDefault;
        SecondaryTextDefault = secondaryTextDefault;

        ButtonsOption = buttonsOption;
        Callback = callback;
        error = _error;

        TitleReplacements = new string[0];
        MainReplacements = new string[0];
        SecondaryReplacements = new string[0];
    }
    /// <summary>
    /// Null replacement arrays become empty ones, so setup skips formatting for those texts.
    /// </summary>
    public PopupInfoParams(PopupInfoOptionButtons buttonsOption,
        string titleLocalizationTag, string titleDefault, string[] titleReplacements,
        string mainTextLocalizationTag, string mainTextDefault, string[] mainReplacements,
        bool _error = false,
        string secondaryTextLocalizationTag = null, string secondaryTextDefault = null, string[] secondaryReplacements = null,
        Action<bool> callback = null
    )
    {
        TitleLocalizationTag = titleLocalizationTag;
        MainTextLocalizationTag = mainTextLocalizationTag;
        SecondaryTextLocalizationTag = secondaryTextLocalizationTag;

        TitleDefault = titleDefault;
        MainTextDefault = mainTextDefault;
        SecondaryTextDefault = secondaryTextDefault;
        
        ButtonsOption = buttonsOption;
        Callback = callback;
        error = _error;

        TitleReplacements = titleReplacements != null ? titleReplacements : new string[0];
        MainReplacements = mainReplacements != null ? mainReplacements : new string[0];
        SecondaryReplacements = secondaryReplacements != null ? secondaryReplacements : new string[0];
    }

    // Title and main text by localization tags, the main text with no default
    public PopupInfoParams(PopupInfoOptionButtons buttonsOption,
        string titleLocalizationTag, string titleDefault,
        string mainTextLocalizationTag
    ) : this(buttonsOption, titleLocalizationTag, titleDefault, mainTextLocalizationTag, string.Empty)
    {
    }
}

public class OverlayPopupInfos: OverlayPopupBase
{
    #region FIELDS
    [SerializeField] private Text m_labelTitle;
    [SerializeField] private Text m_labelMain;
    [SerializeField] private Text m_labelSecondary;

    [SerializeField] private GameObject m_buttonsContainer;
    [SerializeField] private ButtonScaleOnMouse m_buttonOk;
    [SerializeField] private ButtonScaleOnMouse m_buttonCancel;
    [SerializeField] private ButtonScaleOnMouse m_buttonText;
    [SerializeField] private ButtonScaleOnMouse m_buttonClose;

    /// <summary>
    /// Data must hold a boxed PopupInfoParams; unboxing null or another type throws.
    /// </summary>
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

        // The container shows for any option above None in enum order; OK shows unless the layout
        // is Custom, cancel only for OKAndCancel, and the text button only for Custom.
        m_buttonsContainer.SetActive(_infoParams.ButtonsOption > PopupInfoOptionButtons.None);
        m_buttonOk.gameObject.SetActive(_infoParams.ButtonsOption != PopupInfoOptionButtons.Custom);
        m_buttonCancel.gameObject.SetActive(_infoParams.ButtonsOption == PopupInfoOptionButtons.OKAndCancel);
        m_buttonText.gameObject.SetActive(_infoParams.ButtonsOption == PopupInfoOptionButtons.Custom);
        m_buttonOk.AddClickListener(_OnBtnOkClicked);
        // The text button shares the OK handler, so a Custom layout also reports true.
        m_buttonText.AddClickListener(_OnBtnOkClicked);
        m_buttonCancel.AddClickListener(Close);

        Game _game = Game.Instance;
        Localizator _localizator = _game != null ? _game.Localizator : null;

        m_labelTitle.text = _localizator != null ? _localizator.GetLoc(_infoParams.TitleLocalizationTag, _infoParams.TitleDefault) : _infoParams.TitleDefault;
        if (_infoParams.TitleReplacements != null && _infoParams.TitleReplacements.Length > 0)
        {
            // For example, a title "Leg {0}" with replacements ["3"] becomes "Leg 3".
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
        // Main text sits low when the secondary label is shown and centered otherwise.
        m_labelMain.alignment = m_labelSecondary.gameObject.activeSelf ? TextAnchor.LowerCenter : TextAnchor.MiddleCenter;

        if (_infoParams.error && SoundsManager.Instance != null)
        {
            SoundsManager.Instance.TryPlaySound(SoundAction.menuErrorBackReturn);
        }
    }

    protected override void _Reset()
    {
        base._Reset();
        // Setup adds listeners every time, so they are removed here to keep one handler per button
        // on the next showing.
        m_buttonOk.RemoveAllClickListeners();
        m_buttonCancel.RemoveAllClickListeners();
        m_buttonText.RemoveAllClickListeners();
        m_labelTitle.text = null;
        m_labelMain.text = null;
        m_labelSecondary.text = null;
        m_labelSecondary.gameObject.SetActive(false);
    }

    private void _OnBtnOkClicked()
    {
        PopupInfoParams _params = _Data;
        // Calls the base Close directly so this class's Close override does not also fire the
        // callback; the callback runs once, with true.
        base.Close();
        if (_params.Callback != null)
            _params.Callback(true);
    }

    public override void Close()
    {
        PopupInfoParams _params = _Data;
        base.Close();
        if (_params.Callback != null)
            _params.Callback(_params.ButtonsOption != PopupInfoOptionButtons.OKAndCancel);
    }

    #endregion OVERRIDES
}
