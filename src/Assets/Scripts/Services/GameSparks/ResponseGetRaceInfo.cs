/*
 * Defines two plain value types describing a race leg and a boat, each with a Copy that returns an
 * independent duplicate. RaceLegInfosDetails only carries data. BoatInfos and its nested Stats and
 * Display structs can also be filled from a string-keyed dictionary, as produced by a JSON parser.
 * Missing, null or unparseable entries fall back to fixed defaults: "imoca" names, polar id 1,
 * white colour, the "zennoza" bundle and NaN stats. Because these are structs, FromDefault and
 * FromJsonDict change the variable they are called on and hand back a copy of it.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using Services.GameSparks;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// One race leg's dates, title, times, distances, skipper count and start and finish places, held
/// by value.
/// </summary>
public struct RaceLegInfosDetails
{
    /// <summary>
    /// A start or finish place; Copy duplicates every field, and the strings can be shared because
    /// .NET strings are immutable.
    /// </summary>
    public struct Local
    {
        public string CityName;
        public string CountryCodeDisplay;
        public string CountryCodeFlag;
        public Vector2 Coord;

        public float Heading;
        public Local Copy()
        {
            return new Local()
            {
                CityName = CityName,
                CountryCodeDisplay = CountryCodeDisplay,
                CountryCodeFlag = CountryCodeFlag,
                Coord = new Vector2(this.Coord.x, this.Coord.y),
                Heading = Heading
            };
        }
    }

    /// <summary>
    /// Each start and close moment is stored both as a long and as a DateTime, and nothing here
    /// keeps the pair in step, so code that sets one must set the other.
    /// </summary>
    public long? StartDateTS;
    public DateTime? StartDateTime;
    public long? CloseDateTS;
    public DateTime? CloseDateTime;

    public string RaceTitle;

    public long RemainingTimeS;     // in seconds
    public long TotalTimeS;            // in seconds

    public float RemaingDistanceMiles;
    public int TotalDistanceMilesEstimated;
    public float DoneDistanceMiles;

    public int TotalNumSkippers;

    public Local LocalStart;
    public Local LocalFinish;

    public int FullpackSkinDiscountCredits;

    /// <summary>
    /// Nullable fields copy over as they are, with null staying null; the two Local values are
    /// duplicated through Local.Copy.
    /// </summary>
    public RaceLegInfosDetails Copy()
    {
        return new RaceLegInfosDetails()
        {
            StartDateTS = this.StartDateTS.HasValue ? (long?)this.StartDateTS : (long?)null,
            StartDateTime = this.StartDateTime.HasValue ? (DateTime?)this.StartDateTime : (DateTime?)null,
            CloseDateTS = this.CloseDateTS.HasValue ? (long?)this.CloseDateTS : (long?)null,
            CloseDateTime = this.CloseDateTime.HasValue ? (DateTime?)this.CloseDateTime : (DateTime?)null,
            RaceTitle = this.RaceTitle,
            RemainingTimeS = RemainingTimeS,
            TotalTimeS = TotalTimeS,
            RemaingDistanceMiles = RemaingDistanceMiles,
            TotalDistanceMilesEstimated = TotalDistanceMilesEstimated,
            DoneDistanceMiles = DoneDistanceMiles,
            TotalNumSkippers = TotalNumSkippers,
            LocalStart = this.LocalStart.Copy(),
            LocalFinish = this.LocalFinish.Copy(),
            FullpackSkinDiscountCredits = FullpackSkinDiscountCredits
        };
    }
}

/// <summary>
/// Describes a boat: type, names, polar id, skin, display colours, lock flag, asset bundle and
/// physical stats. BundleGameObjectName, InViewerGameObjectName and InViewerFriendGameObjectName
/// derive prefab names from name.
/// </summary>
public struct BoatInfos
{
    /// <summary>
    /// Physical figures for a boat, where NaN means unknown; NaN never equals anything, so callers
    /// must test with float.IsNaN.
    /// </summary>
    public struct Stats
    {
        public float length;
        public float width;
        public float airDraught;
        public float draught;
        public float weight;
        public float maxSpeed;
        public float upwindSails;
        public float downwindSails;

        public Stats FromDefault()
        {
            length = float.NaN;
            width = float.NaN;
            airDraught = float.NaN;
            draught = float.NaN;
            weight = float.NaN;
            maxSpeed = float.NaN;
            upwindSails = float.NaN;
            downwindSails = float.NaN;
            return this;
        }

        /// <summary>
        /// A null dictionary gives all NaN. For each key, a missing, null or unparseable value
        /// leaves NaN; TryParse writes 0 on failure and the following assignment overwrites it.
        /// Values are parsed from their ToString text with the current culture, e.g. a length of
        /// 18.28 reads back as 18.28 where '.' is the decimal separator.
        /// </summary>
        public Stats FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (dictRoot == null) return this.FromDefault();

            object obj;
            if (!(dictRoot.TryGetValue("length", out obj) && obj != null && float.TryParse(obj.ToString(), out length))) length = float.NaN;
            if (!(dictRoot.TryGetValue("width", out obj) && obj != null && float.TryParse(obj.ToString(), out width))) width = float.NaN;
            if (!(dictRoot.TryGetValue("airDraught", out obj) && obj != null && float.TryParse(obj.ToString(), out airDraught))) airDraught = float.NaN;
            if (!(dictRoot.TryGetValue("draught", out obj) && obj != null && float.TryParse(obj.ToString(), out draught))) draught = float.NaN;
            if (!(dictRoot.TryGetValue("weight", out obj) && obj != null && float.TryParse(obj.ToString(), out weight))) weight = float.NaN;
            if (!(dictRoot.TryGetValue("maxSpeed", out obj) && obj != null && float.TryParse(obj.ToString(), out maxSpeed))) maxSpeed = float.NaN;
            if (!(dictRoot.TryGetValue("upwindSails", out obj) && obj != null && float.TryParse(obj.ToString(), out upwindSails))) upwindSails = float.NaN;
            if (!(dictRoot.TryGetValue("downwindSails", out obj) && obj != null && float.TryParse(obj.ToString(), out downwindSails))) downwindSails = float.NaN;
            return this;
        }

        public Stats Copy()
        {
            return new Stats()
            {
                length = length,
                width = width,
                airDraught = airDraught,
                draught = draught,
                weight = weight,
                maxSpeed = maxSpeed,
                upwindSails = upwindSails,
                downwindSails = downwindSails
            };
        }

        /// <summary>
        /// Builds a JSON-like text of the stats for logging.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder("{ ")
                .Append(@"""length"" : ").Append(length)
                .Append(@", ""width"" : ").Append(width)
                .Append(@", ""airDraught"" : ").Append(airDraught)
                .AppendFormat(@", ""weight"" : {0}", weight)
                .Append(@", ""maxSpeed"" : ").Append(maxSpeed)
                .AppendFormat(@", ""upwindSails"" : {0}", upwindSails)
                .AppendFormat(@", ""downwindSails"" : {0}", downwindSails)
                .Append(" }")
                .ToString();
        }
    }

    /// <summary>
    /// Holds up to two colours as hex strings; Color1 and Color2 turn them into Color values each
    /// time they are read.
    /// </summary>
    public struct Display
    {
        public string color1;
        public string color2;
        public Display(string color1, string color2 = null)
        {
            this.color1 = color1; this.color2 = color2;
        }
        /// <summary>
        /// Converts through ToHexa with a "#" prefix; when no second colour is given, color2 stays
        /// null.
        /// </summary>
        public Display(Color color1, Color? color2 = null)
        {
            this.color1 = color1.ToHexa("#", true); this.color2 = color2.HasValue ? color2.Value.ToHexa("#", true) : null;
        }
        /// <summary>
        /// A null or empty string gives null; anything else is parsed by FromHexa on every read.
        /// </summary>
        public Color? Color1 { get => color1 == null || color1.Length == 0 ? (Color?)null : ColorExtensions.FromHexa(default(Color), color1, 256); }
        public Color? Color2 { get => color2 == null || color2.Length == 0 ? (Color?)null : ColorExtensions.FromHexa(default(Color), color2, 256); }

        /// <summary>
        /// Default look: opaque white as "#ffffffff", with no second colour.
        /// </summary>
        public Display FromDefault()
        {
            color1 = "#ffffffff";
            color2 = null;
            return this;
        }

        public Display FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (dictRoot == null) return this.FromDefault();

            object obj;

            // The string is assigned inside the test, so an empty value fails the Length check and
            // is replaced: a missing or empty color1 becomes "#ffffffff" and a missing or empty
            // color2 becomes null.
            if (!(dictRoot.TryGetValue("color1", out obj) && obj != null && (color1 = obj.ToString()).Length > 0)) color1 = "#ffffffff";
            if (!(dictRoot.TryGetValue("color2", out obj) && obj != null && (color2 = obj.ToString()).Length > 0)) color2 = null;
            obj = null;
            return this;
        }

        public Display Copy()
        {
            return new Display()
            {
                color1 = color1,
                color2 = color2
            };
        }
    }

    public string type;
    public string label;
    public string name;
    /// <summary>
    /// Must be above zero for IsValid; the parser uses 1 when the value is absent.
    /// </summary>
    public int polar_id;

    public string skin_id;
    public string skinName; //externalized skinName
    public string defaultSkin;

    public Display display;
    public bool locked;

    public string assetBundle;

    public Stats stats;

    public string BundleGameObjectName { get => GetObjectName("InGame"); }
    public string InViewerGameObjectName { get => GetObjectName("InViewer"); }
    public string InViewerFriendGameObjectName { get => GetObjectName("Friend"); }

    /// <summary>
    /// Resets every field to the built-in defaults, and the result satisfies IsValid.
    /// display.FromDefault() and stats.FromDefault() act on the fields themselves, because calling
    /// a method on a struct field reaches the stored value.
    /// </summary>
    public BoatInfos FromDefault()
    {
        type = "imoca";
        name = "imoca";
        label = "imoca";
        polar_id = 1;

        skin_id = null;
        skinName = string.Empty;
        defaultSkin = null;

        locked = false;

        display.FromDefault();

        assetBundle = "zennoza";

        stats.FromDefault();
        return this;
    }

    public BoatInfos FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return this.FromDefault();

        object obj;

        type = dictRoot.TryGetValue("type", out obj) && obj != null ? obj.ToString() : "imoca";
        name = dictRoot.TryGetValue("name", out obj) && obj != null ? obj.ToString() : "imoca";
        // label falls back to the name parsed just above, so these lines must stay in this order,
        // e.g. {"name":"Figaro"} with no label gives label "Figaro".
        label = dictRoot.TryGetValue("label", out obj) && obj != null ? obj.ToString() : name;
        
        if (!(dictRoot.TryGetValue("polar_id", out obj) && obj != null && int.TryParse(obj.ToString(), out polar_id))) polar_id = 1;

        skin_id = dictRoot.TryGetValue("skin_id", out obj) && obj != null ? obj.ToString() : null;
        skinName = dictRoot.TryGetValue("skinName", out obj) && obj != null ? obj.ToString() : string.Empty;
        defaultSkin = dictRoot.TryGetValue("defaultSkin", out obj) && obj != null ? obj.ToString() : null;
        
        // bool.TryParse ignores case, so a boxed true, whose text is "True", reads as true; any
        // other text leaves locked false.
        if (!(dictRoot.TryGetValue("locked", out obj) && obj != null && bool.TryParse(obj.ToString(), out locked))) locked = false;

        // If the key exists but its value is not a dictionary, the cast yields null and
        // Display.FromJsonDict falls back to its defaults.
        if (dictRoot.TryGetValue("display", out obj)) display = new Display().FromJsonDict(obj as Dictionary<string, object>);
        else display.FromDefault();

        // An empty string is also replaced by "zennoza", because of the Length check on the
        // assigned value.
        if (!(dictRoot.TryGetValue("assetBundle", out obj) && obj != null && (assetBundle = obj.ToString()).Length > 0))
            assetBundle = "zennoza";

        // As with display, a value that is not a dictionary makes the stats all NaN.
        if (dictRoot.TryGetValue("stats", out obj)) stats = new Stats().FromJsonDict(obj as Dictionary<string, object>);
        else stats = new Stats().FromDefault();

        obj = null;
        return this;
    }

    /// <summary>
    /// Strings are shared; display and stats are duplicated through their own Copy methods.
    /// </summary>
    public BoatInfos Copy()
    {
        return new BoatInfos()
        {
            type = this.type,
            label = this.label,
            name = this.name,
            polar_id = this.polar_id,
            skin_id = this.skin_id,
            skinName = this.skinName,
            defaultSkin = this.defaultSkin,
            display = this.display.Copy(),
            locked = this.locked,
            assetBundle = this.assetBundle,
            stats = this.stats.Copy()
        };
    }

    private string GetObjectName(string prefab_suffix)
    {
        // Removes spaces and dots, trims, lowercases and appends "_" plus the suffix as given,
        // e.g. name "Mini 6.50" with "InGame" gives "mini650_InGame"; a null name gives an empty
        // string.
        return name == null ? string.Empty : name.Replace(" ", string.Empty).Replace(".", string.Empty).Trim().ToLower() + "_" + prefab_suffix;
    }
    /// <summary>
    /// Needs non-null type, name and label and a positive polar_id; skin, display and stats are not
    /// checked.
    /// </summary>
    public bool IsValid { get => type != null && name != null && label != null && polar_id > 0; }

    public override string ToString()
    {
        return new StringBuilder("{ type : ")
            .Append(type)
            .Append(", name : ")
            .Append(name)
            .Append(", label : ")
            .Append(label)
            .Append(", polar id : ")
            .Append(polar_id)
            .AppendFormat(", AssetBundle : {0}", assetBundle)
            .Append(", skin id : ")
            .Append(skin_id)
            .AppendFormat(", color1 : {0}", display.color1)
            .AppendFormat(", color2 : {0}", display.color2)
            .AppendFormat(", stats : {0}", stats.ToString())
            .Append(" }")
            .ToString();
    }
}
