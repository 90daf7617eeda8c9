using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class DropdownYachtClub : MonoBehaviour {
  // EVENTS ---------------------------------------------------------------
  public System.Action<string> OnValueChangeEvent = null;

  const string m_emptyField = "-";

  private Dropdown m_dropdown = null;
  private List<string> m_options = new List<string>();
  private List<DataYachtClub> m_yachtClubs = new List<DataYachtClub>();

  // Flag are loading one by one
  private bool[] m_flagsLoaded;

  [SerializeField] private DropdownsLocal m_dropdownsLocal = null;
  // --------------------------------------------------------------------------

  private Dropdown _Dropdown {
    get {
      if (m_dropdown == null) {
        m_dropdown = GetComponent<Dropdown>();
      }
      return m_dropdown;
    }
  }

  // --------------------------------------------------------------------------
  public bool IsInit { get; private set; } = false;
  public bool HasError { get; private set; } = false;

  public bool interactable {
    get { return _Dropdown.interactable; }
    set { _Dropdown.interactable = value; }
  }

  // --------------------------------------------------------------------------
  public void OnEnable() {
    if (HasError) {
      return;
    }

    if (!IsInit)
      return;

    // Don't want to save at first call for nothing
    _SortDropDown();

    _Dropdown.onValueChanged.AddListener(_OnValueChange);
  }

  public void OnDisable() {
    _Reset(true);
  }

  public void Sort() {
    _SortDropDown();
  }

  // --------------------------------------------------------------------------
  public void Init() {
    _Reset(false);
    Game game = Game.Instance;
    GameSparksManager gameSparkManager = (game != null) ? game.GameSparksManager : null;
    if (gameSparkManager == null) {
      HasError = true;
      return;
    }

    gameSparkManager.GetYachtClubs(_OnGetYacthClub, _OnGetYacthClubError, null);
  }

  // --------------------------------------------------------------------------
  /// <summary>
  /// Set initial value from user
  /// </summary>
  public bool Setup(UserInfos.Personal userInfos) {
    // Just do it if already init
    if (!IsInit) {
      Debug.LogError("The yacht clubs dropdown should be init before setup", this);
      return false;
    }

    _Dropdown.value = _GetIndex(userInfos.yachtClub.name);
    return true;
  }

  // --------------------------------------------------------------------------
  private void _OnGetYacthClub(Services.GameSparks.ResponseGetYachtClubs response) {
    if (response == null) {
      HasError = true;
      return;
    }

    m_yachtClubs = response.Data;

    // Local dropdowns are active once yacht clubs are loaded
    m_dropdownsLocal.enabled = true;

    IsInit = true;
  }

  private void _OnGetYacthClubError(Services.GameSparks.ResponseGetYachtClubs response) {
    if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR666) {
      // NO DATA AVAILABLE, DON'T ERROR
      IsInit = true;

      // Local dropdowns are disabled when no data
      m_dropdownsLocal.enabled = false;
      return;
    }

    HasError = true;
  }

  private void _SortDropDown() {
    int index = _Dropdown.value;
    string previousOption = (index < 0 || index >= m_options.Count) ? null : m_options[index];

    // If an empty option was previously set then get back to empty
    if (previousOption != null && previousOption.Equals(m_emptyField))
      previousOption = null;

    // Sort
    m_yachtClubs.Sort((DataYachtClub yc1, DataYachtClub yc2) => {
      // Set country code at beginning
      DataCountry? dataCountry = (m_dropdownsLocal != null) ? m_dropdownsLocal.CurrentDataCountry : null;
      if (dataCountry.HasValue) {
        DataCountry country = dataCountry.Value;
        string countryCode = country._id;
        if (!string.IsNullOrEmpty(countryCode)) {
          if (countryCode.Equals(yc1.countryCode)) {
            if (!countryCode.Equals(yc2.countryCode)) {
              return -1;
            }
          }
          else if (countryCode.Equals(yc2.countryCode)) {
            return 1;
          }
        }

        // If no country set or country met for both yacht club, at least order by countries
        if (string.IsNullOrEmpty(yc1.countryCode)) {
          if (!string.IsNullOrEmpty(yc2.countryCode)) {
            return -1;
          }
        }
        else {
          if (string.IsNullOrEmpty(yc2.countryCode)) {
            return 1;
          }

          int cmpCC = string.Compare(yc1.countryCode, yc2.countryCode);
          if (cmpCC != 0)
            return cmpCC;
        }
      }

      // Countries are proper order, so check regular name cmp
      return string.Compare(yc1.name, yc2.name);
    });

    // Save new options
    _Dropdown.ClearOptions();
    m_options.Clear();
    m_options.Add(m_emptyField);

    int listCount = m_yachtClubs.Count;
    for (int i = 0; i < listCount; i++) {
      m_options.Add(m_yachtClubs[i].name);
    }

    _Dropdown.AddOptions(m_options);

    // Finally load option images
    StopAllCoroutines();
    m_flagsLoaded = new bool[listCount + 1];
    m_flagsLoaded[0] = true;
    if (isActiveAndEnabled) {
      // Create base flag url
      StringBuilder sb = new StringBuilder(Constants.REMOTE_FLAGS_BASE_IMG_URL).Append("/").Append(64).Append("/");
      string flagUrlBase = sb.ToString();

      // Load all images
      string countryCode, yachClubName;
      for (int i = 0; i < listCount; i++) {
        // Get flag name
        countryCode = m_yachtClubs[i].countryCode;
        yachClubName = m_yachtClubs[i].name;

        // If incomplete data index is proper for dropdown
        if (string.IsNullOrEmpty(countryCode) || string.IsNullOrEmpty(yachClubName)) {
          _Dropdown.options[i + 1].image = null;
          m_flagsLoaded[i + 1] = true;
        }
        else {
          // Concatenate name
          sb.Length = 0;
          // Concatenate the url
          _LoadFlag(i + 1, sb.Append(flagUrlBase).Append(countryCode.Trim().ToUpper()).Append(".png").ToString());
        }
      }
    }

    // Reset value and do not save because it is only sorting
    // Just save previous option just update index
    if (isActiveAndEnabled) {
      _Dropdown.onValueChanged.RemoveListener(_OnValueChange);
    }

    _Dropdown.value = _GetIndex(previousOption);

    if (isActiveAndEnabled) {
      _Dropdown.onValueChanged.AddListener(_OnValueChange);
    }
  }

  // --------------------------------------------------------------------------
  private void _LoadFlag(int optionIndex, string flagUrl) {
    if (optionIndex < 1)
      return;

    // Avoid flag to override previous one if loaded faster
    StartCoroutine(_CheckPreviousFlagLoadedAndLoad(optionIndex, flagUrl));
  }

  private IEnumerator _CheckPreviousFlagLoadedAndLoad(int optionIndex, string flagUrl) {
    // Wait until all previous flag are loaded
    yield return new WaitUntil(() => m_flagsLoaded[optionIndex - 1]);

    // Load proper flag from web
    yield return ImageUtils.LoadImage(flagUrl, (Texture2D texture) => {
      if (optionIndex >= _Dropdown.options.Count)
        return;

      // If error return empty texture but need to be save as loaded
      if (texture == null) {
        _Dropdown.options[optionIndex].image = null;
        m_flagsLoaded[optionIndex] = true;
        return;
      }

      int width = texture.width;
      int height = texture.height;
      _Dropdown.options[optionIndex].image = Sprite.Create(texture, new Rect(0.0f, 0.0f, width, height), new Vector2(0.5f, 0.5f), 10);
      m_flagsLoaded[optionIndex] = true;
    }, true, false, true, false, null);
  }

  // --------------------------------------------------------------------------
  private void _Reset(bool shouldClearListener) {
    // Stop loading images
    StopAllCoroutines();
    m_flagsLoaded = new bool[1];
    m_flagsLoaded[0] = true;

    // Clear data
    IsInit = false;
    HasError = false;

    // Clear from options
    _Dropdown.ClearOptions();
    m_options.Clear();
    m_options.Add(m_emptyField);
    _Dropdown.AddOptions(m_options);

    // Select first
    if (shouldClearListener || isActiveAndEnabled) {
      _Dropdown.onValueChanged.RemoveListener(_OnValueChange);
    }

    _Dropdown.value = 0;

    if (!shouldClearListener && isActiveAndEnabled) {
      _Dropdown.onValueChanged.AddListener(_OnValueChange);
    }
  }

  // --------------------------------------------------------------------------
  private void _OnValueChange(int index) {
    string playerYc = (index < 0 || index >= m_options.Count) ? null : m_options[index];

    // Send event if any
    if (OnValueChangeEvent != null) {
      OnValueChangeEvent.Invoke(playerYc);
    }

    // Get player data
    Game game = Game.Instance;
    PlayerManager playerManager = (game != null) ? game.PlayerManager : null;
    if (playerManager == null) {
      return;
    }

    // Do not save yacht club when no change
    if (string.IsNullOrEmpty(playerYc)) {
      // If null or none, do not save
      if (string.IsNullOrEmpty(playerManager.UserInfos.personal.yachtClub.name)) {
        return;
      }
    }
    // Save yacht club data
    else if (playerYc.Equals(playerManager.UserInfos.personal.yachtClub.name)) {
      return;
    }

    playerManager.UserInfos.personal.yachtClub = _GetLocal(playerYc);
    playerManager.UserInfos.IsDirty = true;
  }

  // --------------------------------------------------------------------------
  private int _GetIndex(string yachtClubName) {
    if (string.IsNullOrEmpty(yachtClubName)) {
      return 0;
    }

    yachtClubName = yachtClubName.Trim().ToLower();

    string currentYc;
    int count = m_options.Count;
    for (int i = 0; i < count; i++) {
      currentYc = m_options[i];
      if (string.IsNullOrEmpty(currentYc))
        continue;

      if (currentYc.Trim().ToLower().Equals(yachtClubName)) {
        return i;
      }
    }

    return 0;
  }

  private UserInfos.Personal.Local _GetLocal(string yachtClubName) {
    if (string.IsNullOrEmpty(yachtClubName)) {
      return new UserInfos.Personal.Local().FromDefault();
    }

    yachtClubName = yachtClubName.Trim().ToLower();

    DataYachtClub currentYachtClub;
    int count = m_yachtClubs.Count;
    for (int i = 0; i < count; i++) {
      currentYachtClub = m_yachtClubs[i];
      if (string.IsNullOrEmpty(currentYachtClub.name))
        continue;

      if (currentYachtClub.name.Trim().ToLower().Equals(yachtClubName)) {
        return currentYachtClub.ToLocal();
      }
    }

    return new UserInfos.Personal.Local().FromDefault();
  }
}
