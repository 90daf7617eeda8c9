/*
 * Account settings popup that, during setup, initialises the locale and yacht-club dropdowns,
 * requests the user's infos from GameSparksManager and fills the form from the response, closing
 * itself if any step fails. _Setup waits on m_isUserInfosSet, which only _FillForm sets to true,
 * after it has filled every field and attached the change handlers; OnDisable, Hide and _Setup
 * clear it again. Edits to names and toggles are written into PlayerManager.UserInfos and mark it
 * dirty when they differ from the stored value. Hide detaches those handlers and, outside reduced
 * mode, asks the manager to send the user infos. In reduced mode the form is read-only, and the
 * disconnect button closes the popup, disconnects and moves the state machine to login.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupAccount : OverlayPopupBase
{
    [Header("Misc Buttons")]
    public List<ButtonScaleOnMouse> Buttons;
    [SerializeField] private ButtonsGroupConfirmation m_btnDisconnect = null;

    [Header("Misc Labels")]
    [SerializeField] private Text m_labelEmail;
    [SerializeField] private InputField m_labelFirstName;
    [SerializeField] private InputField m_labelLastName;

    [Header("Misc Dropdowns")]
    [SerializeField] private DropdownGender m_dropdownGender;
    [SerializeField] private DropdownsDate m_dropdownsBirthdate;
    [SerializeField] private DropdownsLocal m_dropdownsLocal;
    [SerializeField] private DropdownYachtClub m_dropdownYachtClub;

    [Header("Misc Toggles")]
    [SerializeField] private TwoButtonsToggle m_toggleRacesInfos;
    [SerializeField] private TwoButtonsToggle m_togglePartners;

    [Header("User Name")]
    [SerializeField] private Text m_labelUserName;
    [SerializeField] private GameObject m_ButtonChangeUserName;
    [SerializeField] private GameObject m_ChangeUsernameSuccessSignal;

    [Header("Avatar")]
    [SerializeField] private Image m_avatarImage;
    [SerializeField] private Text m_avatarLabel;
    [SerializeField] private Sprite m_avatarDefault;

    [Header("Purchases")]
    [SerializeField] private ButtonScaleOnMouse m_buttonRestorePurchases;
    [SerializeField] private GameObject m_containerRestorePurchases;

    [Header("Navigation")]
    [SerializeField] private ScrollBehavior m_scollbehavior;
    [SerializeField] private FormNavigation m_formNavigation;

    /// <summary>
    /// Names as loaded by _FillForm. The name handlers compare against them to tell a real edit
    /// from a return to the loaded value; Hide resets them to null.
    /// </summary>
    private string m_setupFirstName;
    private string m_setupLasttName;

    /// <summary>
    /// Shared gate for the wait in _Setup, for _FillForm and for OnUserDetailsLoaded. It is true
    /// only after the form has been filled and its listeners attached.
    /// </summary>
    private bool m_isUserInfosSet = false;

    // Use this for initialization
    protected override void Start()
    {
        // The restore-purchases container and button are hidden and disabled at start, and nothing
        // in this class turns them back on.
        m_containerRestorePurchases.SetActive(false);
        m_buttonRestorePurchases.enabled = false;

        m_btnDisconnect.AddClickListener(_Disconnect);
        base.Start();
    }

    private void OnEnable()
    {
        // The subscription lasts only while the component is enabled, because OnDisable removes
        // it.
        GameSparksManager.OnUserDetailsLoaded += OnUserDetailsLoaded;
    }

    private void OnDisable()
    {
        m_isUserInfosSet = false;

        GameSparksManager.OnUserDetailsLoaded -= OnUserDetailsLoaded;
    }

    private void OnUserDetailsLoaded(DataPlayerDetails playerDetails)
    {
        // `this == null` uses Unity's overloaded comparison, which is true for a destroyed
        // component that still gets the static event. The flag check drops details that arrive
        // before the form has been filled.
        if (this == null || !m_isUserInfosSet)
        {
            return;
        }

        m_labelUserName.text = playerDetails.Name;
        // Shows the new name and hides the container of the change-username button. It then
        // requests the user infos again, so _OnUserInfos and _FillForm run once more with fresh
        // data.
        m_ButtonChangeUserName.transform.parent.gameObject.SetActive(false);
        GameSparksManager manager = Game.Instance?.GameSparksManager;
        manager.GetUserInfos(_OnUserInfos, null, null);
    }

    public override void Show(System.Action callback = null, object data = null)
    {
        // FormNavigation is re-enabled on every show before the base show runs.
        m_formNavigation.enabled = true;
        base.Show(callback, data);
    }

    public override void Hide(bool shouldForce)
    {
        // Detaches the handlers that _FillForm attaches at its end. This runs before the infos are
        // sent, so nothing else can mark UserInfos dirty at this point.
        m_labelFirstName.onValueChanged.RemoveListener(_OnFirstNameChange);
        m_labelLastName.onValueChanged.RemoveListener(_OnLastNameChange);
        m_toggleRacesInfos.OnValueChangeEvent -= _OnRaceInfosChange;
        m_togglePartners.OnValueChangeEvent -= _OnPartnersChange;

        m_setupFirstName = null;
        m_setupLasttName = null;

        m_isUserInfosSet = false;

        ReducedModeManager reducedModeManager = Game.Instance?.ReducedModeManager;

        // When there is no ReducedModeManager, or it is not in Reduced mode, the infos are sent.
        // In reduced mode the form was not editable, so nothing is sent.
        if (reducedModeManager == null || reducedModeManager.CurrentMode != ReducedModeManager.Mode.Reduced)
        {
            GameSparksManager manager = Game.Instance?.GameSparksManager;
            if (manager != null)
            {
                manager.SendUserInfos(null, false, null, null);
            }   
        }

        base.Hide(shouldForce);

        if (Game.Instance.AnalyticsManager != null)
        {
            // The analytics report uses the toggle values as they stand after the popup is hidden.
            Game.Instance.AnalyticsManager.SetUserNotifications(m_toggleRacesInfos.Value, m_togglePartners.Value);
        }
    }

    protected override IEnumerator _Show(System.Action callback, object data)
    {
        yield return base._Show(callback, data);

        // Runs only after the base show coroutine has finished.
        m_scollbehavior.ForceValue(1);
    }

    /// <summary>
    /// Runs in order: locale dropdowns, then yacht-club dropdown, each awaited until it is
    /// initialised or reports an error. It then requests the user infos and waits for the form to
    /// be filled before it sets interactivity. Any failure along the way closes the popup and ends
    /// the coroutine.
    /// </summary>
    protected override IEnumerator _Setup(object data)
    {
        m_isUserInfosSet = false;

        m_dropdownsLocal.Init();
        // WaitUntil checks the condition once per frame, so the setup waits as long as the
        // dropdown needs.
        yield return new WaitUntil(() => m_dropdownsLocal.IsInit || m_dropdownsLocal.HasError);
        if (m_dropdownsLocal.HasError)
        {
            Close();
            yield break;
        }

        m_dropdownYachtClub.Init();
        yield return new WaitUntil(() => m_dropdownYachtClub.IsInit || m_dropdownYachtClub.HasError);
        if (m_dropdownYachtClub.HasError)
        {
            Close();
            yield break;
        }

        Game game = Game.Instance;

        GameSparksManager gameSparksManager = game?.GameSparksManager;
        if (gameSparksManager == null)
        {
            Close();
            yield break;
        }
        gameSparksManager.GetUserInfos(_OnUserInfos, null, null);

        // Returns only after _FillForm finishes. _FillForm runs as a separate coroutine, started
        // by _OnUserInfos on this component.
        yield return new WaitUntil(() => m_isUserInfosSet);

        ReducedModeManager reducedModeManager = game?.ReducedModeManager;
        if (reducedModeManager != null && reducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced)
        {
            // A null Buttons list counts as zero buttons, so no button is switched to reduced
            // mode.
            int buttonsCount = Buttons?.Count ?? 0;
            for (int i = 0; i < buttonsCount; i++)
            {
                reducedModeManager._SetReducedMode(true, Buttons[i]);
            }

            m_labelFirstName.interactable = false;
            m_labelLastName.interactable = false;
            m_dropdownGender.interactable = false;
            m_dropdownsBirthdate.interactable = false;
            m_dropdownsLocal.interactable = false;
            m_dropdownYachtClub.interactable = false;
            m_toggleRacesInfos.interactable = false;
            m_togglePartners.interactable = false;
        }
        else
        {
            m_labelFirstName.interactable = true;
            m_labelLastName.interactable = true;
            m_dropdownGender.interactable = true;
            m_dropdownsBirthdate.interactable = true;
            m_dropdownsLocal.interactable = true;
            m_dropdownYachtClub.interactable = true;
            m_toggleRacesInfos.interactable = true;
            m_togglePartners.interactable = true;
        }
    }

    /// <summary>
    /// A null response closes the popup. Otherwise the form is filled in a coroutine, because the
    /// dropdowns need frames to set up.
    /// </summary>
    private void _OnUserInfos(Services.GameSparks.ResponseGetUserInfos response)
    {
        if (response == null)
        {
            Close();
            return;
        }

        StartCoroutine(_FillForm(response.infos));
    }

    /// <summary>
    /// Fills the dropdowns first: locale (awaited until set up or in error), then yacht club, then
    /// gender, with one frame between steps. The plain fields come next, and the change listeners
    /// are attached only after another frame. Setting InputField.text fires onValueChanged, so
    /// attaching the listeners earlier would make the loaded values count as user edits and mark
    /// UserInfos dirty.
    /// </summary>
    private IEnumerator _FillForm(UserInfos userInfos)
    {
        UserInfos.Personal personalInfos = userInfos.personal;

        if (!m_dropdownsLocal.Setup(personalInfos))
        {
            Close();
            yield break;
        }

        yield return new WaitUntil(() => m_dropdownsLocal.IsSetup || m_dropdownsLocal.HasError);
        if (m_dropdownsLocal.HasError)
        {
            Close();
            yield break;
        }

        yield return null; // To force refresh dropdowns
        if (!m_dropdownYachtClub.Setup(personalInfos))
        {
            Close();
            yield break;
        }

        if (!m_dropdownGender.IsInit)
            m_dropdownGender.Init();

        yield return null; // To force refresh dropdowns
        // Reads the email from PlayerPrefs, using "-" when the key is missing, and lowercases it.
        m_labelEmail.text = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, "-").ToLower();
        m_labelUserName.text = Game.Instance.PlayerDetails.Name;
        // When canNotChangeDisplayName is true, the change button's container is hidden and the
        // success signal is shown; when it is false, the reverse.
        m_ButtonChangeUserName.transform.parent.gameObject.SetActive(!userInfos.canNotChangeDisplayName);
        m_ChangeUsernameSuccessSignal.SetActive(userInfos.canNotChangeDisplayName);
        // The chained assignment stores the loaded name both in the field and as the baseline the
        // name handlers compare against.
        m_labelFirstName.text = m_setupFirstName = personalInfos.firstName;
        m_labelLastName.text = m_setupLasttName = personalInfos.lastName;
        m_dropdownGender.SelectionStr = personalInfos.gender;
        
        m_dropdownsBirthdate.TimeStampStrMilliseconds = personalInfos.birthdate;
        m_toggleRacesInfos.Value = personalInfos.raceInfos;
        m_togglePartners.Value = personalInfos.partners;

        if (m_avatarImage != null)
        {
            // The default sprite is assigned first. The AvatarHandler instance is created here and
            // not stored.
            m_avatarImage.sprite = m_avatarDefault;
            new AvatarHandler(this, m_avatarImage, Game.Instance.PlayerDetails.avatarHash, Game.Instance.PlayerDetails.avatarPict, m_avatarLabel);
        }

        yield return null; // To force refresh dropdowns

        m_labelFirstName.onValueChanged.AddListener(_OnFirstNameChange);
        m_labelLastName.onValueChanged.AddListener(_OnLastNameChange);
        m_toggleRacesInfos.OnValueChangeEvent += _OnRaceInfosChange;
        m_togglePartners.OnValueChangeEvent += _OnPartnersChange;
        
        m_isUserInfosSet = true;
    }

    /// <summary>
    /// Four cases apply. An empty value with an empty baseline writes the baseline and is not
    /// dirty. An empty value with a non-empty baseline falls through, so it is written and marked
    /// dirty. A value equal to the baseline is written without dirtying. Any other value is written
    /// and dirtied. For example, with baseline "Ann", typing "Anna" sets dirty; going back to "Ann"
    /// restores the name, but IsDirty stays true, since it is never reset here.
    /// </summary>
    private void _OnFirstNameChange(string value)
    {
        PlayerManager playerManager = Game.Instance?.PlayerManager;
        if (playerManager == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(value))
        {
            if (string.IsNullOrEmpty(m_setupFirstName))
            {
                playerManager.UserInfos.personal.firstName = m_setupFirstName;
                return;
            }
        }
        else if (value.Equals(m_setupFirstName))
        {
            playerManager.UserInfos.personal.firstName = m_setupFirstName;
            return;
        }

        playerManager.UserInfos.personal.firstName = value;
        playerManager.UserInfos.IsDirty = true;
    }

    /// <summary>
    /// Follows the same rules as the first-name handler, using m_setupLasttName as the baseline.
    /// </summary>
    private void _OnLastNameChange(string value)
    {
        PlayerManager playerManager = Game.Instance?.PlayerManager;
        if (playerManager == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(value))
        {
            if (string.IsNullOrEmpty(m_setupLasttName))
            {
                playerManager.UserInfos.personal.lastName = m_setupLasttName;
                return;
            }
        }
        else if (value.Equals(m_setupLasttName))
        {
            playerManager.UserInfos.personal.lastName = m_setupLasttName;
            return;
        }

        playerManager.UserInfos.personal.lastName = value;
        playerManager.UserInfos.IsDirty = true;
    }

    private void _OnRaceInfosChange(bool value)
    {
        PlayerManager playerManager = Game.Instance?.PlayerManager;
        if (playerManager == null)
        {
            return;
        }

        // Compares with the value already stored in UserInfos, so only a real change sets IsDirty.
        if (value == playerManager.UserInfos.personal.raceInfos)
        {
            return;
        }

        playerManager.UserInfos.personal.raceInfos = value;
        playerManager.UserInfos.IsDirty = true;
    }

    private void _OnPartnersChange(bool value)
    {
        PlayerManager playerManager = Game.Instance?.PlayerManager;
        if (playerManager == null)
        {
            return;
        }

        // Like the race-infos handler, it dirties UserInfos only when the stored value actually
        // changes.
        if (value == playerManager.UserInfos.personal.partners)
        {
            return;
        }

        playerManager.UserInfos.personal.partners = value;
        playerManager.UserInfos.IsDirty = true;
    }

    private void _Disconnect()
    {
        // Each required dependency is checked first; if one is missing, the method only logs an
        // error and does nothing else.
        if (Game.Instance == null)
        {
            Debug.LogError($"[{nameof(OverlayPopupAccount)}][_Disconnect] Could not find game instance");
            return;
        }
        if (Game.Instance.GameSparksManager == null)
        {
            Debug.LogError($"[{nameof(OverlayPopupAccount)}][_Disconnect] Could not find gamesparks manager");
            return;
        }
        if (Game.Instance.FSM == null)
        {
            Debug.LogError($"[{nameof(OverlayPopupAccount)}][_Disconnect] Could not find FSM");
            return;
        }
        // After closing, the reconnection state is cleared and the DisconnectedScreen's CanCheckGS
        // is turned off before DisconnectUser is called and the state changes to login.
        Close();

        if (Singleton<ReconnectionManager>.Instance != null)
            Singleton<ReconnectionManager>.Instance.Clear();

        if (Singleton<DisconnectedScreen>.Instance != null)
            Singleton<DisconnectedScreen>.Instance.CanCheckGS = false;

        Game.Instance.GameSparksManager.DisconnectUser(true);

        Game.Instance.FSM.ChangeState(nameof(StateLoginIn));
    }
}
