using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Game-wide constants (server urls, colors, settings enums) and the small helpers that go with them.
/// Partial: the sail ids (Constants.SailsId) stand with the race code.
/// </summary>
public static partial class Constants
{
  public const bool IS_DEBUG = false;

  // One hour in seconds
  public const int kHour = 3600;

  #region urls
  // Base of the game's static files (flags, map tiles, winds, localization); the setting GAME_CDN_URL points
  // it at another place, such as a file:// folder on this machine
  public static readonly string CDN_BASE_URL = Environment.GetEnvironmentVariable("GAME_CDN_URL") ?? "https://static.sailgame.example/offshore";
  public static readonly string REMOTE_FLAGS_BASE_IMG_URL = CDN_BASE_URL + "/flags";
  public static readonly string MAP_DATA_BASE_URL         = CDN_BASE_URL + "/map";
  public static readonly string WIND_REFERENCES_URL       = CDN_BASE_URL + "/winds/references.txt?ts=";
  // %version% and %language% are replaced by the localization id and language code
  public static readonly string DEFAULT_LOCA_URL_XML      = CDN_BASE_URL + "/loca/%version%/%language%.xml";
  public static readonly string DEFAULT_LOCA_URL_JSON     = CDN_BASE_URL + "/loca/%version%/%language%.json";
  #endregion

  #region colors
  public static readonly Color MainColorBoatDefault   = new Color(1f, 1f, 1f, 1f);
  public static readonly Color MainColorBoatCertified = new Color(0.16f, 0.62f, 0.91f, 1f);
  public static readonly Color MainColorBoatChampion  = new Color(0.95f, 0.77f, 0.06f, 1f);
  public static readonly Color MainColorBoatTopVSR    = new Color(0.61f, 0.35f, 0.71f, 1f);
  public static readonly Color MainColorBoatBranding  = new Color(0.9f, 0.3f, 0.24f, 1f);

  // Price labels: affordable or not
  public static readonly Color sufficientPrice   = new Color(1f, 1f, 1f, 1f);
  public static readonly Color unsufficientPrice = new Color(1f, 0.25f, 0f, 1f);
  #endregion

  #region enums
  /// <summary>
  /// Sizes (pixels) of the flag images on the server
  /// </summary>
  public enum FlagResolution
  {
    FR32 = 32,
    FR64 = 64
  }

  public enum GenderType
  {
    NC,
    M,
    F
  }

  /// <summary>
  /// Graphics quality the player chooses (index saved in the preferences)
  /// </summary>
  public enum QualitySetting
  {
    VeryLow,
    Low,
    Medium,
    High
  }

  /// <summary>
  /// Panels of the in-race settings menu
  /// </summary>
  public enum InGameSettingsType
  {
    None,
    Friends,
    Followers,
    Messages,
    Rankings,
    OtherRaces,
    Assistance,
    Preferences
  }

  public enum RankingFilterType
  {
    General,
    Friends,
    Country
  }

  /// <summary>
  /// Map grid sizes, from the finest to the coarsest
  /// </summary>
  public enum GridResolution
  {
    W360H180,
    W270H135,
    W180H90,
    W120H60,
    W100H50
  }

  /// <summary>
  /// Wind forecast time, in hours from now (Off: no forecast shown)
  /// </summary>
  public enum PrevisionTime
  {
    Off = -1,
    Now = 0,
    Min = 0,
    _24h = 24,
    H168 = 168,
    _7days = 168,
    Max = 168
  }

  public enum SailWindType
  {
    Upwind,
    Reaching,
    Downwind
  }
  #endregion

  #region helpers
  /// <summary>
  /// Open an url, after the player's confirmation in the info popup when asked.
  /// target: browser window of web builds ("_blank")
  /// </summary>
  public static void OpenURL(string url, bool shouldConfirm, string title, string message, string target = "_blank")
  {
    if (string.IsNullOrEmpty(url)) return;

    LobbyPopupManager popupManager = LobbyPopupManager.Instance;
    if (!shouldConfirm || popupManager == null)
    {
      Application.OpenURL(url);
      return;
    }

    popupManager.TryOpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKAndCancel,
      null, title, null, message, false, null, null,
      ok => { if (ok) Application.OpenURL(url); }));
  }

  /// <summary>
  /// Closest common ratio (16:9, 16:10, 3:2, 4:3) of a screen resolution
  /// </summary>
  public static float GetClosetScreenRatio(Resolution resolution)
  {
    float ratio = resolution.height > 0 ? (float)resolution.width / resolution.height : CommonScreenRatio.W16H9;
    if (ratio < 1f) ratio = 1f / ratio;

    float[] ratios = { CommonScreenRatio.W16H9, CommonScreenRatio.W16H10, CommonScreenRatio.W3H2, CommonScreenRatio.W4H3 };
    float closest = ratios[0];
    foreach (float r in ratios)
    {
      if (Mathf.Abs(r - ratio) < Mathf.Abs(closest - ratio)) closest = r;
    }
    return closest;
  }

  public static string GetLocalizedRankFilterType(RankingFilterType type, Localizator localizator)
  {
    string name = type.ToString();
    return localizator != null ? localizator.GetLoc("vro.app.ranking.Filter" + name, name) : name;
  }

  /// <summary>
  /// Pointer color of a boat by its player's status (null for regular players)
  /// </summary>
  public static Color? GetPointerColorByPlayerStatus(PlayerBase player)
  {
    if (player == null) return null;

    switch (player.Status)
    {
      case PlayerStatus.Champion:  return MainColorBoatChampion;
      case PlayerStatus.TopVSR:    return MainColorBoatTopVSR;
      case PlayerStatus.Certified:
      case PlayerStatus.Real:      return MainColorBoatCertified;
      case PlayerStatus.Sponsor:   return MainColorBoatBranding;
      default:                     return null;
    }
  }

  /// <summary>
  /// True when dark text reads better than white on the color
  /// </summary>
  public static bool IsBrightColor(Color color)
  {
    return (0.299f * color.r + 0.587f * color.g + 0.114f * color.b) > 0.6f;
  }

  public static SailWindType GetSailWindType(SailsId sailId)
  {
    switch (sailId)
    {
      case SailsId.Jib:
      case SailsId.LightJib:
      case SailsId.AutoJib:
      case SailsId.AutoLightJib:
        return SailWindType.Upwind;
      case SailsId.Spi:
      case SailsId.LightGnk:
        return SailWindType.Downwind;
      default:
        return SailWindType.Reaching;
    }
  }

  /// <summary>
  /// Forecast time of a delay in hours (rounded to the hour, not before now)
  /// </summary>
  public static PrevisionTime GetClosestPrevTime(float deltaHours)
  {
    return (PrevisionTime)Mathf.Max(0, Mathf.RoundToInt(deltaHours));
  }

  /// <summary>
  /// Forecast time of a delay in hours, within the forecast range
  /// </summary>
  public static PrevisionTime GetClosestPrevTimeClamped(float deltaHours)
  {
    return (PrevisionTime)Mathf.Clamp(Mathf.RoundToInt(deltaHours), (int)PrevisionTime.Min, (int)PrevisionTime.Max);
  }

  public static string GetLabelTextFromPrevTime(PrevisionTime prevTime, bool showSign = false)
  {
    return GetLabelTextFromPrevTime((int)prevTime, showSign);
  }

  /// <summary>
  /// Label of a forecast time: "Now", "12h", "+3d"...
  /// </summary>
  public static string GetLabelTextFromPrevTime(int hours, bool showSign = false)
  {
    Game game = Game.Instance;
    Localizator localizator = game != null ? game.Localizator : null;

    if (hours < 0)  return localizator != null ? localizator.GetLoc("vro.app.winds.Off", "Off") : "Off";
    if (hours == 0) return localizator != null ? localizator.GetLoc("vro.app.winds.Now", "Now") : "Now";

    string sign = showSign ? "+" : string.Empty;
    if (hours >= 48 && hours % 24 == 0)
    {
      string day = localizator != null ? localizator.GetLoc("vro.app.general.DayShort", "d") : "d";
      return sign + (hours / 24) + day;
    }
    return sign + hours + "h";
  }

  /// <summary>
  /// Keys of the encrypted server files (3: AES key, 4: AES iv)
  /// </summary>
  public static string IMG_STR(int index)
  {
    switch (index)
    {
      case 3:  return "c8Xq2LwR7nVt4KzP9mYb3HsJ6dFg1AeU";
      case 4:  return "T5rWk8NqZ2vLx7Cm";
      default: return null;
    }
  }

  /// <summary>
  /// AES (CBC, PKCS7) decryption of a server file; null when it cannot be decrypted
  /// </summary>
  public static byte[] DecryptResponseToByteArray(byte[] data, string key, string iv)
  {
    if (data == null || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(iv)) return null;

    try
    {
      using (Aes aes = Aes.Create())
      {
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = Encoding.UTF8.GetBytes(iv);
        using (ICryptoTransform decryptor = aes.CreateDecryptor())
        {
          return decryptor.TransformFinalBlock(data, 0, data.Length);
        }
      }
    }
    catch (CryptographicException e)
    {
      Debug.LogWarningFormat("[Constants] Decryption failed: {0}".ColorTo("ffce00ff"), e.Message);
      return null;
    }
  }

  /// <summary>
  /// Deflate decompression of a server file to text; null when it cannot be read
  /// </summary>
  public static string DecompressResponseToString(byte[] data)
  {
    if (data == null) return null;

    try
    {
      using (MemoryStream input = new MemoryStream(data))
      using (DeflateStream deflate = new DeflateStream(input, CompressionMode.Decompress))
      using (StreamReader reader = new StreamReader(deflate, Encoding.UTF8))
      {
        return reader.ReadToEnd();
      }
    }
    catch (InvalidDataException e)
    {
      Debug.LogWarningFormat("[Constants] Decompression failed: {0}".ColorTo("ffce00ff"), e.Message);
      return null;
    }
  }
  #endregion
}
