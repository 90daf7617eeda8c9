/*
 * Drives three chained UnityEngine.UI dropdowns (country, region, city) filled from
 * GameSparksManager requests, and keeps a linked yacht club dropdown sorted by the chosen country.
 * Init requests countries, and _OnGetCountries fills the list and sets IsInit. Setup then selects
 * the user's stored country, which requests regions; the region callback restores the stored
 * region and requests cities, and the city callback restores the town and sets IsSetup. Until
 * IsSetup is true, selections only restore the stored values; afterwards each change ends in
 * _UpdateData, which writes the differences into the player's UserInfos and marks them dirty.
 * Index 0 of every dropdown is a "-" placeholder, so UI index i maps to list index i - 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DropdownsLocal : MonoBehaviour {
  /// <summary>
  /// Placeholder option put at index 0 of every dropdown by the load callbacks and _Reset.
  /// </summary>
  private const string m_emptyLocal = "-";

  [SerializeField] private Dropdown m_dropdownCountries = null;
  [SerializeField] private Dropdown m_dropdownRegions = null;
  [SerializeField] private Dropdown m_dropdownCities = null;
  /// <summary>
  /// Re-sorted on every country change and included in the combined interactable property.
  /// </summary>
  [SerializeField] private DropdownYachtClub m_dropdownYachtClub = null;

  /// <summary>
  /// Current selection per level; a default-constructed value means nothing is selected and is
  /// recognised by an empty _id, adminCode or name.
  /// </summary>
  private DataCountry m_currentCountry;
  private DataRegion m_currentRegion;
  private DataCity m_currentCity;

  /// <summary>
  /// Name-sorted lists from the latest responses, null until the first response arrives; list index
  /// i is dropdown option i + 1.
  /// </summary>
  private List<DataCountry> m_dataCountries = null;
  private List<DataRegion> m_dataRegions = null;
  private List<DataCity> m_dataCities = null;

  private GameSparksManager m_gameSparksManager = null;
  /// <summary>
  /// Stored user data given to Setup; the region and city callbacks read its dept and town while
  /// the setup pass is running.
  /// </summary>
  private UserInfos.Personal m_userInfos = null;

  // GETTERS AND SETTERS -------------------------------------------------------------
  public bool IsInit { get; private set; }
  /// <summary>
  /// False while the setup pass is restoring stored values, so changes are not saved; once true,
  /// city and region changes reach _UpdateData.
  /// </summary>
  public bool IsSetup { get; private set; }
  public bool HasError { get; private set; }
  public bool interactable {
    get {
      // True only when all four dropdowns are interactable.
      return m_dropdownCountries.interactable && m_dropdownRegions.interactable && m_dropdownCities.interactable &&
             m_dropdownYachtClub.interactable;
    }
    set {
      bool interact = value;
      // Chained assignment sets the same value on all four dropdowns.
      m_dropdownCountries.interactable = m_dropdownRegions.interactable = m_dropdownCities.interactable = m_dropdownYachtClub.interactable = interact;
    }
  }

  /// <summary>
  /// Read by DropdownYachtClub's sort to put the chosen country's clubs first; null when no country
  /// is named or the countries are not loaded, otherwise the first loaded entry that the current
  /// country Equals, or null if none does.
  /// </summary>
  public DataCountry? CurrentDataCountry {
    get {
      if (string.IsNullOrEmpty(m_currentCountry.name) || m_dataCountries == null)
        return null;
      DataCountry dataCountry;
      int count = m_dataCountries.Count;
      for (int i = 0; i < count; i++) {
        dataCountry = m_dataCountries[i];
        if (m_currentCountry.Equals(dataCountry.name)) {
          return dataCountry;
        }
      }

      return null;
    }
  }

  private GameSparksManager _GameSparksManager {
    get {
      // Stays null while Game.Instance is null, so the next read tries again instead of caching a
      // missing manager.
      if (m_gameSparksManager == null) {
        Game game = Game.Instance;
        if (game == null) {
          return (m_gameSparksManager = null);
        }

        m_gameSparksManager = game.GameSparksManager;
      }

      return m_gameSparksManager;
    }
  }

  // MONO METHODS -------------------------------------------------------------
  private void Awake() {
    // Suppose no error initially
    HasError = false;
  }

  /// <summary>
  /// DropdownYachtClub sets this component's enabled to true once its clubs load, which runs this;
  /// listeners are attached only after a successful Init.
  /// </summary>
  private void OnEnable() {
    if (HasError) {
      return;
    }

    if (!IsInit)
      return;

    m_dropdownCountries.onValueChanged.AddListener(_OnCountryChange);
    m_dropdownRegions.onValueChanged.AddListener(_OnRegionsChange);
    m_dropdownCities.onValueChanged.AddListener(_OnCityChange);
  }

  /// <summary>
  /// Detaches listeners before _Reset so clearing and resetting the values saves nothing; the flags
  /// are cleared so Init must run again.
  /// </summary>
  private void OnDisable() {
    m_dropdownCountries.onValueChanged.RemoveListener(_OnCountryChange);
    m_dropdownRegions.onValueChanged.RemoveListener(_OnRegionsChange);
    m_dropdownCities.onValueChanged.RemoveListener(_OnCityChange);

    _Reset();

    IsInit = false;
    IsSetup = false;
    HasError = false;
  }

  // GLOBAL METHODS -------------------------------------------------------------
  public void Init() {
    // Suppose not initialize
    IsInit = false;
    IsSetup = false;
    HasError = false;

    // The answer arrives later in _OnGetCountries or _OnGetCountriesError; IsInit stays false
    // until then.
    _LoadCountries();
  }

  private void _LoadCountries() {
    GameSparksManager gameSparkManager = _GameSparksManager;
    if (gameSparkManager == null) {
      // A missing manager is an error only before initialisation.
      if (!IsInit)
        HasError = true;
      return;
    }

    gameSparkManager.GetCountries(_OnGetCountries, _OnGetCountriesError, null);
  }

  // SETUP -------------------------------------------------------------
  /// <summary>
  /// Set initial value from user
  /// </summary>
  public bool Setup(UserInfos.Personal userInfos) {
    // Setup requires a completed Init; calling it earlier is logged and sets HasError.
    if (!IsInit) {
      Debug.LogError("Locals dropdown are not initialized!", this);
      HasError = true;
      return false;
    }

    IsSetup = false;
    m_userInfos = userInfos;

    // Need to wait for data
    if (m_dataCountries == null) {
      // No countries were loaded, so there is nothing to restore and setup counts as done.
      IsSetup = true;
      return true;
    }

    int countryIndex = -1;
    // Find current country index
    if (!string.IsNullOrEmpty(m_userInfos.country)) {
      for (int i = 0; i < m_dataCountries.Count; i++) {
        // Matches the stored value against the country _id, not its name, trimmed and ignoring
        // case: a stored " ab " matches _id "AB".
        if (string.Equals(m_dataCountries[i]._id.Trim(), userInfos.country.Trim(), System.StringComparison.OrdinalIgnoreCase)) {
          countryIndex = i;
          break;
        }
      }
    }

    // Set index
    if (countryIndex >= 0) {
      m_currentCountry = m_dataCountries[countryIndex];
      m_dropdownCountries.value = countryIndex + 1; // Shifted with default value at index 0
      // Called directly so the region chain runs even when setting the value fires no listener,
      // for example when it was already selected or no listener is attached.
      _OnCountryChange(countryIndex + 1);
    }
    else {
      // No stored country matches, so the chain ends here with everything empty and setup
      // complete.
      m_currentCountry = new DataCountry();
      m_dropdownCountries.value = 0;
      IsSetup = true;
    }

    return true;
  }

  private void _OnGetCountries(Services.GameSparks.ResponseGetCountries response) {
    // A null response counts as an error only when the component was already initialised.
    if (response == null) {
      if (IsInit)
        HasError = true;
      return;
    }

    // Sorted by name, and the option list below is built in the same order, so option i + 1 is
    // m_dataCountries[i].
    m_dataCountries = response.Data.OrderBy(o => o.name).ToList();

    List<string> options = m_dataCountries.Select(o => o.name).ToList();
    options.Insert(0, m_emptyLocal);

    m_dropdownCountries.enabled = true;
    m_dropdownCountries.interactable = true;
    m_dropdownCountries.ClearOptions();
    m_dropdownCountries.AddOptions(options);
    m_dropdownCountries.value = 0;

    if (!IsInit) {
      IsInit = true;
    }
  }

  private void _OnGetCountriesError(Services.GameSparks.ResponseGetCountries response) {
    // Sub-type ERR666 means no data: initialisation still completes but the country dropdown is
    // emptied and disabled; any other error sets HasError.
    if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR666) {
      // NO DATA AVAILABLE, DON'T ERROR
      IsInit = true;

      m_dropdownCountries.ClearOptions();
      m_dropdownCountries.interactable = false;
      m_dropdownCountries.enabled = false;

      return;
    }

    HasError = true;
  }

  private void _OnCountryChange(int index) {
    index = index - 1; // UI Index is shifted by one because of text at index 0
    Debug.Log("Countries dropdown changed for index " + index);

    // Update current country
    if (m_dataCountries == null) m_currentCountry = new DataCountry();
    else m_currentCountry = (index >= m_dataCountries.Count || index < 0) ? new DataCountry() : m_dataCountries[index];

    // At change of the county we want to order the yacht clubs to have the proper one on top
    if (m_dropdownYachtClub != null) {
      // The sort reads CurrentDataCountry, so m_currentCountry must already be updated here.
      m_dropdownYachtClub.Sort();
    }

    // Clear
    m_dropdownRegions.ClearOptions();
    // Regions and cities drop back to the placeholder before any request, so stale entries never
    // show under a new country.
    m_dropdownCities.ClearOptions();
    List<string> reset = new List<string>();
    reset.Add(m_emptyLocal);
    m_dropdownRegions.AddOptions(reset);
    m_dropdownCities.AddOptions(reset);

    // If no country selected select empty region
    if (string.IsNullOrEmpty(m_currentCountry._id)) {
      // Changing the value fires the region listener; when it is already 0 no event fires, so
      // _OnRegionsChange is called directly, but only once init and setup are both done.
      if (m_dropdownRegions.value != 0) {
        m_dropdownRegions.value = 0;
      }
      // Force update just if done
      else if (IsInit && IsSetup) {
        _OnRegionsChange(0);
      }

      // Ending here during the setup pass leaves the chain unfinished, so it is flagged as an
      // error.
      if (!IsSetup) {
        HasError = true;
      }

      return;
    }

    // Without a manager regions cannot load, so the same fallback as for an empty country applies.
    GameSparksManager gameSparkManager = _GameSparksManager;
    if (gameSparkManager == null) {
      if (m_dropdownRegions.value != 0) {
        m_dropdownRegions.value = 0;
      }
      // Force update just if done
      else if (IsInit && IsSetup) {
        _OnRegionsChange(0);
      }

      if (!IsSetup) {
        HasError = true;
      }

      return;
    }

    // Get regions
    gameSparkManager.GetRegions(_OnGetRegions, m_currentCountry._id, _OnGetRegionsError, null);
  }

  /// <summary>
  /// During setup this restores the stored region; after setup it selects the placeholder so
  /// _OnRegionsChange clears the cities and saves.
  /// </summary>
  private void _OnGetRegions(Services.GameSparks.ResponseGetRegions response) {
    if (response == null) {
      if (!IsSetup)
        HasError = true;
      return;
    }

    m_dataRegions = response.Data.OrderBy(o => o.name).ToList();

    List<string> options = m_dataRegions.Select(o => o.name).ToList();
    options.Insert(0, m_emptyLocal);
    m_dropdownRegions.ClearOptions();
    m_dropdownRegions.enabled = true;
    m_dropdownRegions.interactable = true;
    m_dropdownRegions.AddOptions(options);

    if (!IsSetup) {
      int regionIndex = -1;
      // Find current region index
      if (!string.IsNullOrEmpty(m_userInfos.dept.name)) {
        for (int i = 0; i < m_dataRegions.Count; i++) {
          // Regions are matched by name, trimmed and ignoring case, unlike countries, which match
          // by _id.
          if (string.Equals(m_dataRegions[i].name.Trim(), m_userInfos.dept.name.Trim(), System.StringComparison.OrdinalIgnoreCase)) {
            regionIndex = i;
            break;
          }
        }
      }

      // Set index
      if (regionIndex >= 0) {
        m_currentRegion = m_dataRegions[regionIndex];
        m_dropdownRegions.value = regionIndex + 1; // Shifted with default value at index 0
        _OnRegionsChange(regionIndex + 1);
      }
      else {
        m_currentRegion = new DataRegion();
        m_dropdownRegions.value = 0;
        // No stored region matches, so setup ends with the region and the city empty.
        IsSetup = true;
      }
    }
    // When already setup just force update with index 0
    else {
      // Setting a new value fires the listener; if the value is already 0 the handler is called
      // directly so the update still runs.
      if (m_dropdownRegions.value != 0) {
        m_dropdownRegions.value = 0;
      }
      else {
        _OnRegionsChange(0);
      }
    }
  }

  private void _OnGetRegionsError(Services.GameSparks.ResponseGetRegions response) {
    // ERR666 disables the region dropdown and sets IsInit again without raising an error.
    if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR666) {
      // NO DATA AVAILABLE, DON'T ERROR
      IsInit = true;

      m_dropdownRegions.ClearOptions();
      m_dropdownRegions.interactable = false;
      m_dropdownRegions.enabled = false;

      return;
    }

    HasError = true;
  }

  /// <summary>
  /// Clears the city, then either stops because no country or region is selected or requests cities
  /// for the country _id and the region adminCode.
  /// </summary>
  private void _OnRegionsChange(int index) {
    index = index - 1; // UI Index is shifted by one because of text at index 0
    Debug.Log("Regions dropdown changed for index " + index);

    // Update current region
    if (m_dataRegions == null) m_currentRegion = new DataRegion();
    else m_currentRegion = (index >= m_dataRegions.Count || index < 0) ? new DataRegion() : m_dataRegions[index];

    // Clear city
    m_currentCity = new DataCity();
    m_dropdownCities.ClearOptions();
    List<string> reset = new List<string>();
    reset.Add(m_emptyLocal);
    m_dropdownCities.AddOptions(reset);

    // If no country selected select empty city
    if (string.IsNullOrEmpty(m_currentCountry._id)) {
      if (m_dropdownCities.value != 0) {
        m_dropdownCities.value = 0;
      }
      // Force update just if done
      else if (IsInit && IsSetup) {
        _OnCityChange(0);
      }

      if (!IsSetup) {
        HasError = true;
      }

      return;
    }

    // If no region selected select empty city
    // But be sure to save data because the country was done
    if (string.IsNullOrEmpty(m_currentRegion.adminCode)) {
      if (m_dropdownCities.value != 0) {
        m_dropdownCities.value = 0;
      }
      // Force update just if done
      else if (IsInit && IsSetup) {
        _OnCityChange(0);
      }

      if (!IsSetup) {
        HasError = true;
      }
      // Save with new setup
      else {
        _UpdateData();
      }

      return;
    }

    GameSparksManager gameSparkManager = _GameSparksManager;
    if (gameSparkManager == null) {
      if (m_dropdownCities.value != 0) {
        m_dropdownCities.value = 0;
      }
      // Force update just if done
      else if (IsInit && IsSetup) {
        _OnCityChange(0);
      }

      if (!IsSetup) {
        HasError = true;
      }

      return;
    }

    // Proceed to cities
    gameSparkManager.GetCities(_OnGetCities, m_currentCountry._id, m_currentRegion.adminCode, _OnGetCitiesError, null);
  }

  /// <summary>
  /// Mirrors _OnGetRegions one level down: restore the stored town during setup, otherwise reset to
  /// the placeholder and save.
  /// </summary>
  private void _OnGetCities(Services.GameSparks.ResponseGetCities response) {
    if (response == null) {
      if (!IsSetup)
        HasError = true;
      return;
    }

    m_dataCities = response.Data.OrderBy(o => o.name).ToList();

    List<string> options = m_dataCities.Select(o => o.name).ToList();
    options.Insert(0, m_emptyLocal);
    m_dropdownCities.ClearOptions();
    m_dropdownCities.enabled = true;
    m_dropdownCities.interactable = true;
    m_dropdownCities.AddOptions(options);

    if (!IsSetup) {
      int idCity = -1;
      // Find current city index
      if (!string.IsNullOrEmpty(m_userInfos.town.name)) {
        for (int i = 0; i < m_dataCities.Count; i++) {
          // Towns match by name, trimmed and ignoring case.
          if (string.Equals(m_dataCities[i].name.Trim(), m_userInfos.town.name.Trim(), System.StringComparison.OrdinalIgnoreCase)) {
            idCity = i;
            break;
          }
        }
      }

      // Set index
      if (idCity >= 0) {
        m_currentCity = m_dataCities[idCity];
        m_dropdownCities.value = idCity + 1; // Shifted with default value at index 0
        _OnCityChange(idCity + 1);
      }
      else {
        m_currentCity = new DataCity();
        m_dropdownCities.value = 0;
        // No stored town matches, so setup completes with the city empty.
        IsSetup = true;
      }
    }
    else {
      if (m_dropdownCities.value != 0) {
        m_dropdownCities.value = 0;
      }
      else {
        _OnCityChange(0);
      }
    }
  }

  private void _OnGetCitiesError(Services.GameSparks.ResponseGetCities response) {
    // ERR666 empties and disables the city dropdown without an error.
    if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR666) {
      // NO DATA AVAILABLE, DON'T ERROR
      IsInit = true;

      m_dropdownCities.ClearOptions();
      m_dropdownCities.enabled = false;
      m_dropdownCities.interactable = false;

      return;
    }

    HasError = true;
  }

  /// <summary>
  /// Last step of every chain: during setup it marks setup complete without saving; afterwards
  /// every city change is saved.
  /// </summary>
  private void _OnCityChange(int index) {
    index = index - 1; // UI Index is shifted by one because of text at index 0

    // Update current city
    if (m_dataCities == null) m_currentCity = new DataCity();
    else m_currentCity = (index >= m_dataCities.Count || index < 0) ? new DataCity() : m_dataCities[index];

    // Save data
    if (!IsSetup) {
      IsSetup = true;
    }
    else {
      _UpdateData();
    }
  }

  /// <summary>
  /// Compares the current country, region and city with the player's UserInfos, writes only the
  /// fields that differ and sets IsDirty once if anything changed.
  /// </summary>
  private void _UpdateData() {
    // Get player data
    Game game = Game.Instance;
    if (game == null) {
      return;
    }

    PlayerManager playerManager = game.PlayerManager;
    if (playerManager == null) {
      return;
    }

    // Player changed tags, all tags should be proper DataLocal
    if (string.IsNullOrEmpty(m_currentCity.name) || m_currentCity.Equals(m_emptyLocal)) {
      m_currentCity = new DataCity();
    }

    if (string.IsNullOrEmpty(m_currentRegion.name) || m_currentRegion.Equals(m_emptyLocal)) {
      m_currentRegion = new DataRegion();
    }

    if (string.IsNullOrEmpty(m_currentCountry.name) || m_currentCountry.Equals(m_emptyLocal)) {
      m_currentCountry = new DataCountry();
    }

    // Save data
    bool isDirty = false;
    // Country
    if (string.IsNullOrEmpty(m_currentCountry.name)) {
      // Country cleared but the user had one: the empty country's _id is written and the data is
      // marked dirty.
      if (!string.IsNullOrEmpty(playerManager.UserInfos.personal.country)) {
        playerManager.UserInfos.personal.country = m_currentCountry._id;
        isDirty = true;
      }
    }
    else if (isDirty = !m_currentCountry._id.Equals(playerManager.UserInfos.personal.country)) {
      playerManager.UserInfos.personal.country = m_currentCountry._id;
      isDirty = true;
    }
    // Region
    UserInfos.Personal.Local? local = null;
    if (string.IsNullOrEmpty(m_currentRegion.name)) {
      // A cleared region empties the stored dept name and sets its id to 0.
      if (!string.IsNullOrEmpty(playerManager.UserInfos.personal.dept.name)) {
        playerManager.UserInfos.personal.dept.name = null;
        playerManager.UserInfos.personal.dept.id = 0;
        isDirty = true;
      }
    }
    else if (!m_currentRegion.name.Equals(playerManager.UserInfos.personal.dept.name)) {
      // ToLocal returns a nullable value; the dept is replaced only when it has one.
      if ((local = m_currentRegion.ToLocal()).HasValue) {
        playerManager.UserInfos.personal.dept = local.Value;
        isDirty = true;
      }
    }

    // City
    if (string.IsNullOrEmpty(m_currentCity.name)) {
      if (!string.IsNullOrEmpty(playerManager.UserInfos.personal.town.name)) {
        playerManager.UserInfos.personal.town.name = null;
        playerManager.UserInfos.personal.town.id = 0;
        isDirty = true;
      }
    }
    else if (!m_currentCity.name.Equals(playerManager.UserInfos.personal.town.name)) {
      // The city follows the same rule as the region: replaced only when ToLocal returns a value.
      if ((local = m_currentCity.ToLocal()).HasValue) {
        playerManager.UserInfos.personal.town = local.Value;
        isDirty = true;
      }
    }

    if (isDirty) {
      // IsDirty is set only when a field changed, so repeated selections of the same place store
      // nothing.
      playerManager.UserInfos.IsDirty = true;
    }
  }

  /// <summary>
  /// Returns every dropdown to enabled, interactable and holding only the placeholder at value 0,
  /// and clears the current selections; the loaded lists are kept.
  /// </summary>
  private void _Reset() {
    m_dropdownCountries.ClearOptions();
    m_dropdownRegions.ClearOptions();
    m_dropdownCities.ClearOptions();

    m_dropdownCountries.enabled = true;
    m_dropdownRegions.enabled = true;
    m_dropdownCities.enabled = true;

    m_dropdownCountries.interactable = true;
    m_dropdownRegions.interactable = true;
    m_dropdownCities.interactable = true;

    m_currentCountry = new DataCountry();
    m_currentRegion = new DataRegion();
    m_currentCity = new DataCity();

    List<string> reset = new List<string>();
    reset.Add(m_emptyLocal);
    m_dropdownCountries.AddOptions(reset);
    m_dropdownRegions.AddOptions(reset);
    m_dropdownCities.AddOptions(reset);
    m_dropdownCountries.value = 0;
    m_dropdownRegions.value = 0;
    m_dropdownCities.value = 0;
  }
}
