/*
 * Holds the client configuration the game server sends: content base URLs, per-platform app and
 * asset-bundle versions, card definitions, VSR level thresholds, map and polar update timestamps,
 * timing values and the server/client clock offset. FromDefault assigns a fallback set of URLs and
 * values. FromGSData parses a GameSparks GSData payload, using the same defaults for missing URLs,
 * stores the localisation version in PlayerPrefs and finally raises Game.OnServerSettingsUpdated.
 * Both methods assign the fields and return the struct by value, so callers must keep the returned
 * copy. The computed properties pick the running platform's entry from versions and build the
 * asset bundle URL by substituting its version into assetBundleDir.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

[Serializable]
public struct DataServerSettings
{
    // Default values
    static readonly string DefaultBoatSkinDir = Constants.CDN_BASE_URL + "/boatSkin";
    static readonly string DefaultRaceImageDir = Constants.CDN_BASE_URL + "/leg";
    static readonly string DefaultChampionImageDir = Constants.CDN_BASE_URL + "/champion";
    /// <summary>
    /// Token inside assetBundleDir that currentAssetBundleUrl replaces with the platform's asset
    /// bundle version.
    /// </summary>
    const string VersionPlaceholder = "%version%";
    const string DefaultAssetBundleDir = "http://static.sailgame.example/ressources/WebGL/vro/AssetBundles/%version%";
    const string DefaultAssetBundleVersion = "20170927";
    static readonly string DefaultRaceSponsorDir = Constants.CDN_BASE_URL + "/sponsor";
    static readonly string DefaultLegBrandingDir = Constants.CDN_BASE_URL + "/branding";
    /// <summary>
    /// One hour expressed in seconds, matching the unit of windPreviewDurationInSeconds.
    /// </summary>
    const int DefaultWindPreviewDuration = 60 * 60;
    const int DefaultMaxNumMembersInTeam = 50;
    // gsdata keys
    const string versionsKey = "versions";
    const string androidVersionsKey = "android";
    const string iOSVersionsKey = "ios";
    const string webGLVersionsKey = "webgl";
    const string windowsVersionsKey = "win";
    const string osxVersionsKey = "osx";
    const string defaultVersionsKey = "default";
    const string cardsDefKey = "cardsDef";
    const string vsrLevelsKey = "vsrLevels";
    const string windMinKtsKey = "windMinKts";
    const string nowTSKey = "now";
    const string windPreviewDurationKey = "windPreviewDuration";
    const string autoSailDurationKey = "autoSailPeriod";
    const string languagesKey = "languages";
    // variables
    public string boatSkinDir;
    public string raceImageDir;
    public string championImageDir;
    public string assetBundleDir;
    public string raceSponsorDir;
    public string legBrandingDir;
    public string helpURL;
    public float windMinKts;
    /// <summary>
    /// Server time minus local time, computed from the payload's 'now' value in FromGSData; stays 0
    /// when the payload has none.
    /// </summary>
    public long deltaTS;
    public long windPreviewDurationInSeconds;
    public int autoSailDurationInHour;
    public string localisationVersion;
    public int rankProgressThreshold;
    public long rankProgressCooldown;
    public int maxNumTeamMembers;

    /// <summary>
    /// Keyed by the platform key strings; only platforms present in the payload get an entry.
    /// </summary>
    public Dictionary<string, PlatformVersion> versions;
    public Dictionary<BoatCardType, string> cardsDef;

    //
    // maps
    //
    public Dictionary<int, long> lastMapTilesUpdates;   // mapId, timestamp
    /// <summary>
    /// Both update timestamps are reset to 0 by FromGSData when the payload has no value for them.
    /// </summary>
    public long lastPolarUpdate;
    public long lastMapInfoUpdate;

    // levels 
    public Dictionary<int, long> vsrLevels; // number of points needed to unlock level, level num is the idx here

    // maintenance
    public bool maintenanceMode;

    // partner specifics
    public string weatherPartnerUrl;
    public string weatherPartnerLogo;

    /// <summary>
    /// Returns the key enumerated last in vsrLevels, which for the 1-based sequential keys added by
    /// FromGSData is the number of thresholds; returns 14 when no levels were loaded.
    /// </summary>
    public int maxVsrLevel
    {
        get
        {
            if (vsrLevels != null && vsrLevels.Keys != null && vsrLevels.Keys.Count > 0) return vsrLevels.Keys.LastOrDefault();
            return 14;
        }
    }

    /// <summary>
    /// The Windows and macOS editors map to the same keys as their players, so the editor reads the
    /// desktop version entry; any other runtime uses the 'default' entry.
    /// </summary>
    public string currentPlatformKey
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: return androidVersionsKey;
                case RuntimePlatform.IPhonePlayer: return iOSVersionsKey;
                case RuntimePlatform.WebGLPlayer: return webGLVersionsKey;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor: return windowsVersionsKey;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor: return osxVersionsKey;
                default: return defaultVersionsKey;
            }
        }
    }

    /// <summary>
    /// Returns a fresh PlatformVersion instead of null when the running platform has no entry in
    /// versions.
    /// </summary>
    public PlatformVersion currentPlatformVersion
    {
        get
        {
            string key = currentPlatformKey;
            if (key != null && versions.ContainsKey(currentPlatformKey))
            {
                return versions[currentPlatformKey];
            }
            return new PlatformVersion();
        }
    }

    /// <summary>
    /// Uses the platform's asset bundle version when it is set, otherwise the built-in default
    /// version constant.
    /// </summary>
    public string currentAssetBundleVersion
    {
        get
        {
            string bundleVersion = DefaultAssetBundleVersion;
            if (currentPlatformVersion.currentAssetBundleVersion != null)
            {
                bundleVersion = currentPlatformVersion.currentAssetBundleVersion;
            }
            return bundleVersion;
        }
    }

    /// <summary>
    /// Example: with assetBundleDir ending in '/%version%' and a platform version V, the result
    /// ends in '/V/'. The trailing slash is appended here because GetUrl strips it from server
    /// URLs.
    /// </summary>
    public string currentAssetBundleUrl
    {
        get
        {
            return assetBundleDir.Replace(VersionPlaceholder,currentAssetBundleVersion)+"/";
        }

    }

    public bool IsAppVersionObsolete
    {
        get
        {
            return currentPlatformVersion.IsObsolete;
        }
    }

    //
    // data access
    //

    public DataServerSettings FromDefault()
    {
        // helpURL, the map and polar timestamps, vsrLevels, cardsDef and deltaTS are not assigned
        // here and keep whatever values they already had.
        boatSkinDir = DefaultBoatSkinDir;
        raceImageDir = DefaultRaceImageDir;
        championImageDir = DefaultChampionImageDir;
        assetBundleDir = DefaultAssetBundleDir;
        raceSponsorDir = DefaultRaceSponsorDir;
        legBrandingDir = DefaultLegBrandingDir;
        maxNumTeamMembers = DefaultMaxNumMembersInTeam;
        // An empty versions map makes currentPlatformVersion return a new PlatformVersion, so
        // asset bundles fall back to the default version.
        versions = new Dictionary<string, PlatformVersion>();
        windMinKts = 0;
        windPreviewDurationInSeconds = DefaultWindPreviewDuration;
        autoSailDurationInHour = 24;
        localisationVersion = string.Empty;
        return this;
    }

    /// <summary>
    /// Each section is parsed independently, and missing keys fall back to defaults or empty
    /// collections. The exceptions are cardsDef and localisationVersion, which keep their previous
    /// values when the payload lacks them.
    /// </summary>
    public DataServerSettings FromGSData(GameSparks.Core.GSData gsData)
    {
        boatSkinDir = GetUrl("boatSkinDir", gsData, DefaultBoatSkinDir);
        raceImageDir = GetUrl("raceImageDir", gsData, DefaultRaceImageDir);
        championImageDir = GetUrl("championImageDir", gsData, DefaultChampionImageDir);
        assetBundleDir = GetUrl("assetBundleDir", gsData, DefaultAssetBundleDir);
        raceSponsorDir = GetUrl("raceSponsorDir", gsData, DefaultRaceSponsorDir);
        legBrandingDir = GetUrl("legBrandingDir", gsData, DefaultLegBrandingDir);
        // helpURL has no default, so it becomes null when the key is absent or empty.
        helpURL = GetUrl("helpURL", gsData, null);
        // maps
        lastMapTilesUpdates = new Dictionary<int, long>();
        // Only entries whose key parses as an int map id are kept, and a null value is stored as
        // 0. Example: {'3': 1500} gives lastMapTilesUpdates[3] = 1500.
        if (gsData.ContainsKey("lastMapTilesUpdates"))
        {
            GameSparks.Core.GSData gsTileUpdates = gsData.GetGSData("lastMapTilesUpdates");
            Dictionary<string, object> dictTileUpdates = (Dictionary<string, object>)gsTileUpdates.BaseData;
            foreach (KeyValuePair<string, object> kvp in dictTileUpdates)
            {
				int id = -1;
                if (int.TryParse(kvp.Key, out id))
                {
                    lastMapTilesUpdates[id] = kvp.Value != null ? long.Parse(kvp.Value.ToString()) : 0;
                }
            }
        }
        //
        // versions
        //
        versions = new Dictionary<string, PlatformVersion>();
        if (gsData.ContainsKey(versionsKey))
        {
            GameSparks.Core.GSData gsVersions = gsData.GetGSData(versionsKey);
            // Only these six known platform keys are read; any other entries under versions are
            // ignored.
            List<string> platformsList = new List<string> { androidVersionsKey, iOSVersionsKey, webGLVersionsKey, windowsVersionsKey, osxVersionsKey, defaultVersionsKey };
            foreach (string platform in platformsList)
            {
                if (gsVersions.ContainsKey(platform))
                {
                    PlatformVersion platformVersion = new PlatformVersion();
                    platformVersion.FromJsonDict((((Dictionary<string, object>)gsVersions.GetGSData(platform).BaseData) as Dictionary<string, object>));
                    versions.Add(platform, platformVersion);

                }
            }
        }
        //
        // languages 
        //
        if (gsData.ContainsKey(languagesKey))
        {
            // The approved language list is replaced only by a non-empty list, so an empty server
            // list keeps the current one.
            List<string> list = gsData.GetStringList(languagesKey);
            if(list != null && list.Count > 0){
                Languages.dynamicListApproved = list;
            }
        }

        //
        // cards
        //
        if (gsData.ContainsKey(cardsDefKey))
        {
            GameSparks.Core.GSData gsCardsDef = gsData.GetGSData(cardsDefKey);
            cardsDef = new Dictionary<BoatCardType, string>();
            // Each BoatCardType enum name is looked up as a key; cards the server omits get no
            // entry in cardsDef.
            foreach (BoatCardType card in Enum.GetValues(typeof(BoatCardType)))
            {
                if (gsCardsDef.ContainsKey(card.ToString()))
                {
                    cardsDef.Add(card, gsCardsDef.GetString(card.ToString()));
                }
            }
        }
        // polar
        long? polarUpdateResult = gsData.GetLong("lastPolarUpdate");
        lastPolarUpdate = 0;
        if(polarUpdateResult.HasValue){
            lastPolarUpdate = polarUpdateResult.Value;
        }

        // map info
        long? mapInfoUpdateResult = gsData.GetLong("lastMapInfoUpdate");
        lastMapInfoUpdate = 0;
        if(mapInfoUpdateResult.HasValue){
            lastMapInfoUpdate = mapInfoUpdateResult.Value;
        }

        //
        // vsr levels
        //
        vsrLevels = new Dictionary<int, long>();
        if (gsData.ContainsKey(vsrLevelsKey))
        {
            // Thresholds are keyed from 1 in list order: [100, 250] gives level 1 -> 100 and level
            // 2 -> 250. VSRProgress uses these values as the points target of each level.
            List<int> list = gsData.GetIntList(vsrLevelsKey);
            int i = 1;
            foreach (int val in list)
            {
                vsrLevels.Add(i++, val);
            }
        }

        windMinKts = gsData.ContainsKey(windMinKtsKey) ? (gsData.GetFloat(windMinKtsKey) ?? 0) : 0;
        long? TS = null;
        // The server 'now' value is divided by 1000 before TimeUtils.UnixTimeStampNowByTicks is
        // subtracted. Example: 1000000 from the server against a local value of 990 gives deltaTS
        // = 1000 - 990 = 10. A missing or null value gives 0.
        deltaTS = gsData.ContainsKey(nowTSKey) ? (((TS = gsData.GetLong(nowTSKey)) != null) ? ((long)TS / 1000 - TimeUtils.UnixTimeStampNowByTicks) : 0) : 0;

        rankProgressCooldown = gsData.GetLong("rankProgressCooldown") ?? 0;
        rankProgressThreshold = gsData.GetInt("rankProgressThreshold") ?? 0;

		// Reset before reading, so a missing or null value restores the one-hour default instead
		// of keeping an earlier value.
		windPreviewDurationInSeconds = DefaultWindPreviewDuration;
        if (gsData.ContainsKey(windPreviewDurationKey))
        {
            if (gsData.GetInt(windPreviewDurationKey) != null)
            {
                windPreviewDurationInSeconds = (long)gsData.GetInt(windPreviewDurationKey);
            }
        }

		// Same reset pattern as above, with a default of 24 hours.
		autoSailDurationInHour = 24;
		if (gsData.ContainsKey(autoSailDurationKey))
		{
            if (gsData.GetInt(autoSailDurationKey) != null)
			{
				autoSailDurationInHour = (int)gsData.GetInt(autoSailDurationKey);
			}
		}

		// When the key is absent the field keeps its previous value, which is the empty string
		// after FromDefault.
		if(gsData.ContainsKey("localisationVersion")){
			localisationVersion = gsData.GetString("localisationVersion");
		}

		// A changed version is stored and reloads the current language through the Localizator; an
		// unchanged one is simply rewritten. Both are persisted by the Save call that follows.
		if (localisationVersion != PlayerPrefs.GetString("localisationVersion")) {
			PlayerPrefs.SetString("localisationVersion",localisationVersion);
			Game.Instance.Localizator.Load(Game.Instance.Localizator.CurrentLanguage);
		} else {
			PlayerPrefs.SetString("localisationVersion",localisationVersion);
		}
		PlayerPrefs.Save();

        // Falls back to 50 members when the payload has no value.
        maxNumTeamMembers = gsData.GetInt("maxNumTeamMembers") != null ? gsData.GetInt("maxNumTeamMembers").Value : DefaultMaxNumMembersInTeam;

        // Runs after every field is assigned, so listeners receive a copy of the fully parsed
        // settings.
        if (Game.OnServerSettingsUpdated != null) Game.OnServerSettingsUpdated(this);
        return this;
    }

    /// <summary>
    /// Returns defValue, and logs a warning, for a missing or empty value. Otherwise it removes a
    /// single trailing slash, so 'cdn/skins/' becomes 'cdn/skins' but 'cdn/skins//' keeps one
    /// slash.
    /// </summary>
    private string GetUrl(string key, GameSparks.Core.GSData gsData, string defValue)
    {
		string url = null;
        string gsUrl = gsData.GetString(key);
        url = gsUrl;
		if (url == null || url.Length == 0)
		{
            Debug.LogWarning("could not find " + key + " key in GSData, setting to default");
			url = defValue;
		}
		else
		{
			// remove last slash
			int l = url.Length;
			if (url[l - 1] == '/')
			{
				url = url.Substring(0, l - 1);
			}
		}
        return url;
    }
    //
    // debug
    //
    public override string ToString()
    {
        // Builds a one-line debug summary. Each currentPlatformVersion access repeats the platform
        // lookup in versions.
        StringBuilder buf = new StringBuilder(StringExtension.Bold(" --Server settings-- : ")).
            AppendFormat("wind min speed : {0} knots", windMinKts).
            AppendFormat(", server/client TS delta : {0} seconds", deltaTS).
            Append("  { boats skins dir : " ).
            Append(boatSkinDir).
            Append(",  races images dir : " ).
            Append(raceImageDir).
            Append(",  champion images dir : ").
            Append(championImageDir).
            Append(",  AssetBundle dir : ").
            Append(assetBundleDir);
            
            buf.Append(",  Current App version "+currentPlatformVersion.ToString()).
                Append(",  Current App "+Application.version+" obsolete ? "+IsAppVersionObsolete).
                Append(",  Current platform app accepted range  : "+currentPlatformVersion.OlderVersionAccepted+" - "+currentPlatformVersion.MostRecentVersionAccepted).
                Append(",  Current platform Asset bundle version : ").Append(currentAssetBundleVersion);

            // versions is null on a default struct until FromDefault or FromGSData runs, hence the
            // check.
            if(versions != null){
                buf.Append(",  All versions : ");
                foreach(KeyValuePair<string, PlatformVersion> kvp in versions){
                    string key = "{" + kvp.Key + " : " + kvp.Value.ToString()  + "}";
                    buf.Append(key+string.Empty);
                }
            }

            // Each level is printed as [ level : points threshold ].
            if (vsrLevels != null){
                buf.Append("VSR Levels: ");
                foreach (KeyValuePair<int, long> kvp in vsrLevels)
                {
                    buf.AppendFormat(" [ {0} : {1} ] ", kvp.Key, kvp.Value);
                }
            }

            buf.Append(" }");
        
        return buf.ToString();
    }
}
