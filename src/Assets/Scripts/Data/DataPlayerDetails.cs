using System.Text;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Details of the logged-in player, from the GameSparks account details (user id, display name,
/// location) and their script data (country, team, VSR, avatar, settings...).
/// </summary>
public class DataPlayerDetails
{
  /// <summary>
  /// Subscription settings of the player (extended programs)
  /// </summary>
  public class UserSettings
  {
    const int DefaultProgMaxNumber = 3;

    public string ProductId;
    public long   ExpirationTSMS;
    public int    ProgMaxNumber = DefaultProgMaxNumber;

    public bool IsExpired
    {
      get { return ExpirationTSMS / 1000 <= TimeUtils.UnixTimeStampNowServer; }
    }

    /// <summary>
    /// Read the settings; apply: refresh what shows them
    /// </summary>
    public UserSettings FromGSData(GSData data, bool apply = true)
    {
      if (data != null)
      {
        ProductId      = data.GetString("productId");
        ExpirationTSMS = data.GetLong("expirationDate") ?? 0;
        ProgMaxNumber  = data.GetInt("progMaxNumber") ?? DefaultProgMaxNumber;
      }
      if (apply) Apply();
      return this;
    }

    /// <summary>
    /// Refresh the program lists, whose size depends on the subscription
    /// </summary>
    public void Apply()
    {
      foreach (ProgramControlListManager list in Object.FindObjectsOfType<ProgramControlListManager>())
      {
        list.RefreshDisplay(true);
      }
    }

    /// <summary>
    /// True when the product is this subscription and it is still running
    /// (the server renews it; an expired one has to be bought again)
    /// </summary>
    public bool CheckIfExpiredAndRenewIfNeeded(string productId)
    {
      return !string.IsNullOrEmpty(productId) && productId == ProductId && !IsExpired;
    }
  }

  /// <summary>
  /// Location GameSparks gives with the account
  /// </summary>
  public class LocationData
  {
    public string Country;
  }

  public string UserId;
  public string Name;
  public string Email;
  public string country;
  public long   registered;
  public bool   isSurveyAnswered;
  public bool   gotNotificationsCredits;
  public string avatarHash;
  public string avatarPict;
  public TeamBasicData team;
  public DataVSRInfos vsr = new DataVSRInfos();
  public UserSettings userSettings;
  public LocationData Location = new LocationData();

  public string Id
  {
    get { return UserId; }
  }

  public string DisplayName
  {
    get { return Name; }
  }

  /// <summary>
  /// A registered player has an e-mail account; a guest plays from the device only
  /// </summary>
  public bool IsRegistered
  {
    get { return !string.IsNullOrEmpty(Email); }
  }

  public bool IsGuest
  {
    get { return !IsRegistered; }
  }

  public DataPlayerDetails(GSTypedResponse response)
  {
    GSData data = response != null ? response.BaseData : null;
    if (data == null) return;

    UserId = data.GetString("userId");
    Name   = data.GetString("displayName");

    GSData location = data.GetGSData("location");
    if (location != null) Location.Country = location.GetString("country");

    // The account's e-mail: given by the server, else the one the player signed in with
    string signInEmail = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, string.Empty);
    Email = string.IsNullOrEmpty(signInEmail) ? null : signInEmail;

    GSData scriptData = response.ScriptData;
    if (scriptData == null) return;

    // The game's settings kept by the server (folders, help page, versions...): handed on to the game
    GSData serverSettings = scriptData.GetGSData("serverSettings");
    if (serverSettings != null) Game.ServerSettings.FromGSData(serverSettings);

    Email                   = scriptData.GetString("email") ?? Email;
    country                 = scriptData.GetString("country") ?? Location.Country;
    registered              = scriptData.GetLong("registered") ?? 0;
    isSurveyAnswered        = scriptData.GetBoolean("isSurveyAnswered") ?? false;
    gotNotificationsCredits = scriptData.GetBoolean("gotNotificationsCredits") ?? false;

    GSData avatar = scriptData.GetGSData("avatar");
    if (avatar != null)
    {
      avatarHash = avatar.GetString("gravatarHash");
      avatarPict = avatar.GetString("pict");
    }

    TeamBasicData teamData = new TeamBasicData();
    team = teamData.FromGSData(scriptData.GetGSData("team")) ? teamData : null;

    GSData vsrData = scriptData.GetGSData("vsr");
    if (vsrData != null) vsr.FromGSData(vsrData);

    GSData settings = scriptData.GetGSData("userSettings");
    if (settings != null) userSettings = new UserSettings().FromGSData(settings, false);
  }

  public override string ToString()
  {
    StringBuilder sb = new StringBuilder();
    sb.AppendFormat("[{0}] {1} ({2}), {3}", UserId, Name, country, IsRegistered ? Email : "guest");
    return sb.ToString();
  }
}
