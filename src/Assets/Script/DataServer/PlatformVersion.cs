using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// App versions the server accepts for a platform, and the asset bundles version to load
/// </summary>
public class PlatformVersion
{
  public string OlderVersionAccepted;
  public string MostRecentVersionAccepted;
  public string currentAssetBundleVersion;

  /// <summary>
  /// True when the running app version is out of the accepted range
  /// </summary>
  public bool IsObsolete
  {
    get
    {
      Version current = _Parse(Application.version);
      if (current == null) return false;

      Version older = _Parse(OlderVersionAccepted);
      Version mostRecent = _Parse(MostRecentVersionAccepted);
      return (older != null && current < older) || (mostRecent != null && current > mostRecent);
    }
  }

  public void FromJsonDict(Dictionary<string, object> dictRoot)
  {
    if (dictRoot == null) return;

    object o;
    OlderVersionAccepted      = dictRoot.TryGetValue("olderVersionAccepted", out o) && o != null ? o.ToString() : null;
    MostRecentVersionAccepted = dictRoot.TryGetValue("mostRecentVersionAccepted", out o) && o != null ? o.ToString() : null;
    currentAssetBundleVersion = dictRoot.TryGetValue("assetBundleVersion", out o) && o != null ? o.ToString() : null;
  }

  public override string ToString()
  {
    return string.Format("[{0} - {1}, bundles {2}]", OlderVersionAccepted, MostRecentVersionAccepted, currentAssetBundleVersion);
  }

  private static Version _Parse(string version)
  {
    Version parsed;
    return !string.IsNullOrEmpty(version) && Version.TryParse(version, out parsed) ? parsed : null;
  }
}
