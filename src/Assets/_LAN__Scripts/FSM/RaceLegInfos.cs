/*
 * Holds the client-side description of one race leg and fills it from a dictionary of string keys
 * to objects, as produced from the server's JSON. FromJsonDict reads each key with its own
 * fallback, so apart from a missing or unparsable raceId most fields end up set even when the
 * server omits them. It also reads and updates the shared
 * RaceLauncherButton.ProblemDisplayedStatuses table, keyed by race and leg, to decide which race
 * problem is reported. The properties derive second-based timestamps, keys and image URLs from
 * raceId, legNum and the Game.ServerSettings directories. ToCreditsShopRaceData hands out one
 * cached shop descriptor per instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Mutable record that FromJsonDict overwrites in place, so a reused instance keeps old values
/// wherever a branch does not assign, for example raceLogoLink and raceBrandingLink when the
/// payload has no specialIcons dictionary.
/// </summary>
public class RaceLegInfos
{
    public int raceId;          // Id of the race this leg belongs to
    /// <summary>
    /// Stored as read, so it can be negative: ToCreditsShopRaceData clamps negatives to 0, and
    /// ResponseGetLegsList.LegInfosDetails skips legs with legNum &lt;= 0.
    /// </summary>
    public int legNum;          // Leg number, 0 if race is not a multi leg race
    public StateInRace state;
    public RaceProblem problem;
    public int rank;            // KO Challenge specific
    public int vsrRank;         // player's position in the vsr leaderboard
    public bool challenge;
    public bool payPerPlay;     // is pay-per-play challenge
    public string challengeLocKey;      // Loc key for race/leg description
    public string raceName;     // Name of the race this leg belongs to
    public string legName;      // Name of the race's leg
    public string organizer;    // Organization running the race
    public LegStatus status;    // Status of the leg (opened / running / ended)
    public string schedule;     // Schedule resume
    /// <summary>
    /// When the top-level startDate is missing or 0, FromJsonDict takes it from the start
    /// sub-object's date instead; StartDateTS divides it by 1000.
    /// </summary>
    public long startDate;      // Leg start date in ms (gs server timestamps are all in ms)
    /// <summary>
    /// In ms like startDate; when absent FromJsonDict sets it one minute ahead of the current
    /// timestamp, and LastUpdateTS gives it in seconds.
    /// </summary>
    public long lastUpdate;
    /// <summary>
    /// Not read from the payload directly: copied from RaceLegInfosDetails.TotalTimeS, which
    /// FromJsonDict converts from a value given in days.
    /// </summary>
    public long estimatedTime;  // in seconds
    public RaceType raceType;   // Type of the race (leg or igp)
    public bool hasPendingPayment;  // True if a payment is needed, but not done yet
    public long earlyBirdLimit;
    public BoatInfos boat;      // Info about the boat using to do this race/leg
    public int nbRegistered;    // Total count of skippers in this race/leg
    /// <summary>
    /// When parsed, FromJsonDict raises it to nbRegistered if lower; when absent it stays 0 with no
    /// such clamp.
    /// </summary>
    public int nbTotalSkippers; // The real total count of skippers in this leg
    public int freeCredits;     // The number of free credits gain when you finish this race/leg
    public DataBranding branding;
    /// <summary>
    /// Falls back to one fixed constant both when the color key is missing and when its string does
    /// not parse.
    /// </summary>
    public Color color;
    public bool raceLogo;
    public bool raceBranding;
    public bool unlimitedCards;
    public string raceLogoLink;
    public string raceBrandingLink;
    public int freeWeatherHours;
    public int skinDiscount;
    public Services.GameSparks.RecordInfos record;          // Record infos
    /// <summary>
    /// Rebuilt from default on every FromJsonDict, then filled from legName, nbTotalSkippers,
    /// skinDiscount, the estimates and the start/end sub-objects.
    /// </summary>
    public RaceLegInfosDetails RaceLegInfosDetails;
    /// <summary>
    /// Cached result of ToCreditsShopRaceData, created on first call and updated in place
    /// afterwards.
    /// </summary>
    private OverlayPopupCreditsShop.RaceData m_creditsShopRaceData;
    public bool hasCode;        // If a password is needed to access this race/leg

    public bool? IsMultiLegs;

    #region PROPERTIES
    public long LastUpdateTS
    {
        // Integer division from ms to s, e.g. lastUpdate 1500 gives 1.
        get { return lastUpdate / 1000; }
    }

    public string LegInfosFilename
    {
        // One name per race and leg, e.g. raceId 12 with legNum 3 gives legInfo_12_3.
        get { return string.Format("legInfo_{0}_{1}", raceId, legNum); }
    }

    public string LastUpdateTSPlayerPrefKey
    {
        // Same race/leg pattern as LegInfosFilename, giving legLastUpdateTS_12_3 for that example.
        get { return string.Format("legLastUpdateTS_{0}_{1}", raceId, legNum); }
    }

    public string RaceImageUrl
    {
        get
        {
            StringBuilder stringBuilder = new StringBuilder(Game.ServerSettings.raceImageDir);
            // Appends "/raceId_legNum.jpg" to raceImageDir, e.g. "/12_0.jpg" for a leg parsed with
            // legNum 0.
            stringBuilder.AppendFormat("/{0}_{1}.jpg", raceId, legNum);
            return stringBuilder.ToString();
        }
    }

    public string RaceImageUrlLarge
    {
        get
        {
            StringBuilder stringBuilder = new StringBuilder(Game.ServerSettings.raceImageDir);
            // Same name as RaceImageUrl with a _large suffix before the extension.
            stringBuilder.AppendFormat("/{0}_{1}_large.jpg", raceId, legNum);
            return stringBuilder.ToString();
        }
    }

    public string ChampionImageUrl
    {
        get
        {
            StringBuilder stringBuilder = new StringBuilder(Game.ServerSettings.championImageDir);
            // Same raceId_legNum.jpg naming as RaceImageUrl, but under championImageDir.
            stringBuilder.AppendFormat("/{0}_{1}.jpg", raceId, legNum);
            return stringBuilder.ToString();
        }
    }

    public string GetRaceSponsorImageUrl(string arg)
    {
        StringBuilder stringBuilder = new StringBuilder(Game.ServerSettings.raceSponsorDir);
        // raceId + arg is int-plus-string concatenation, so raceId 12 with arg "_b" yields
        // "/12_b.png", and a null arg yields "/12.png".
        stringBuilder.AppendFormat("/{0}.png", raceId + arg);
        return stringBuilder.ToString();
    }

    public string LegBrandingImageUrl
    {
        get
        {
            // No branding id means no image: the property returns null, which ToString then prints
            // as empty.
            if (string.IsNullOrEmpty(this.branding.id))
            {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder(Game.ServerSettings.legBrandingDir);
            stringBuilder.AppendFormat("/{0}.png", this.branding.id);
            return stringBuilder.ToString();
        }
    }

    public long StartDateTS
    {
        // Integer division from ms to s, matching LastUpdateTS.
        get { return startDate / 1000; }
    }

    public bool IsRankingFinal
    {
        // Challenge legs count as final whatever their status; other legs only once the status is
        // ended.
        get { return status == LegStatus.ended || challenge == true; }
    }
    #endregion

    public OverlayPopupCreditsShop.RaceData ToCreditsShopRaceData()
    {
        // Legs without a positive raceId get no shop descriptor.
        if (raceId <= 0)
        {
            return null;
        }
        // Reuses the cached object, so a caller holding an earlier result sees the updated Id and
        // LegNum.
        if (m_creditsShopRaceData != null)
        {
            m_creditsShopRaceData.Id = raceId;
            // Negative leg numbers are clamped to 0; e.g. legNum -1 becomes 0.
            m_creditsShopRaceData.LegNum = (legNum < 0 ? 0 : legNum);
        }
        else
        {
            m_creditsShopRaceData = new OverlayPopupCreditsShop.RaceData(raceId, (legNum < 0 ? 0 : legNum), true);
        }
        return m_creditsShopRaceData;
    }

    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        // A null dictionary is rejected before any field is touched.
        if (dictRoot == null)
        {
            return false;
        }

        object val;

        // race id
        if (!dictRoot.TryGetValue("raceId", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.raceId))
        {
            // raceId is the only required key: without a parsable value the method stops here,
            // leaving every later field as it was, and ResponseGetLegsList drops the entry.
            return false;
        }

        // leg num
        if (!dictRoot.TryGetValue("legNum", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.legNum))
        {
            // Missing or unparsable legNum is treated as leg 0.
            this.legNum = 0;
        }

        // leg name
        this.legName = dictRoot.TryGetValue("legName", out val) && val != null ?
            val.ToString() : string.Empty;

        // organizer
        this.organizer = dictRoot.TryGetValue("organizer", out val) && val != null ?
            val.ToString() : string.Empty;

        // schedule
        this.schedule = dictRoot.TryGetValue("schedule", out val) && val != null ?
            val.ToString() : string.Empty;

        // status
        if (!dictRoot.TryGetValue("status", out val) || val == null || !EnumExtensions.TryParse<LegStatus>(this.status, val.ToString(), out this.status))
        {
            // Missing or unparsable status falls back to opened.
            this.status = LegStatus.opened;
        }

        // start date
        if (!dictRoot.TryGetValue("startDate", out val) || val == null ||
            !long.TryParse(val.ToString(), out this.startDate))
        {
            // 0 here lets the start sub-object's date fill startDate further down.
            this.startDate = 0;
        }

        // last update
        if (!dictRoot.TryGetValue("lastUpdate", out val) || val == null ||
            !long.TryParse(val.ToString(), out this.lastUpdate))
        {
            // Default is in the future: the timestamp times 1000, plus 60000 ms; e.g. 120 gives
            // 180000.
            this.lastUpdate = (TimeUtils.UnixTimeStampNowMinuteCeil * 1000) + 60000;
        }

        // color
        if (dictRoot.TryGetValue("color", out val) && val != null)
        {
            string retVal = val.ToString();
            // ColorUtility.TryParseHtmlString accepts HTML-style strings such as "#RRGGBB"; an
            // empty string also takes the fallback.
            if (string.IsNullOrEmpty(retVal) || !ColorUtility.TryParseHtmlString(retVal, out this.color))
            {
                this.color = new Color(1f, 0.5019608f, 0.1254902f);
            }
        }
        else
        {
            this.color = new Color(1f, 0.5019608f, 0.1254902f);
        }

        // race name
        this.raceName = dictRoot.TryGetValue("raceName", out val) && val != null ?
            val.ToString() : string.Empty;

        if (!dictRoot.TryGetValue("raceType", out val) || val == null ||
            !EnumExtensions.TryParse<RaceType>(this.raceType, val.ToString(), out this.raceType))
        {
            // Missing or unknown race type falls back to leg.
            this.raceType = RaceType.leg;
        }

        if (!dictRoot.TryGetValue("earlyBirdLimit", out val) || val == null ||
            !long.TryParse(val.ToString(), out this.earlyBirdLimit))
        {
            this.earlyBirdLimit = 0;
        }

        // boat info
        if (dictRoot.TryGetValue("boat", out val) && val != null)
        {
            // boat is filled in place; a value that is not a dictionary reaches
            // BoatInfos.FromJsonDict as null.
            this.boat.FromJsonDict(val as Dictionary<string, object>);
        }
        else
        {
            // No boat entry resets the boat to its defaults so data from an earlier parse does not
            // remain.
            this.boat.FromDefault();
        }

        // problems
        if (dictRoot.TryGetValue("problem", out val) && val != null)
        {
            string retVal = val.ToString();
            if (string.IsNullOrEmpty(retVal) || !EnumExtensions.TryParse<RaceProblem>(this.problem, retVal, out this.problem))
            {
                // An empty or unknown problem string counts as no problem.
                this.problem = RaceProblem.none;
            }
        }
        else
        {
            this.problem = RaceProblem.none;
        }

        //Check if we already display a race problem popup + get if the bad sail
        //should be display (before the start and have to repair a mts sail)
        if (this.problem != RaceProblem.none)
        {
            // Key into the shared status table, e.g. "12_3"; entries persist across parses, so
            // what was displayed before affects this parse.
            string legKey = string.Format("{0}_{1}", this.raceId, this.legNum);
            ProblemDisplayedStatus status = new ProblemDisplayedStatus();
            status.AgroundDisplayed = false;
            status.BadSailDisplayed = false;
            // On a hit, TryGetValue replaces the fresh local status with the stored entry.
            if (RaceLauncherButton.ProblemDisplayedStatuses.TryGetValue(legKey, out status))
            {
                if (status.AgroundDisplayed == true && this.problem == RaceProblem.aground)
                {
                    // An aground problem already shown to the player is reported as wasAground
                    // instead.
                    this.problem = RaceProblem.wasAground;
                }

                if (status.BadSailDisplayed == false && this.problem == RaceProblem.badSail)
                {
                    // badSail survives only when the stored entry has BadSailDisplayed set; e.g. a
                    // first parse adds an entry with it false and keeps badSail, and the next
                    // parse with that entry unchanged reports none.
                    this.problem = RaceProblem.none;
                }
                else if (status.ForceIgnoreBadSail == true && this.problem == RaceProblem.badSail)
                {
                    //bad sail repaired after
                    status.ForceIgnoreBadSail = false;
                    // ForceIgnoreBadSail is consumed here: the flag is cleared and this parse
                    // reports no problem.
                    this.problem = RaceProblem.none;
                }
            }
            else
            {
                // First time a problem is seen for this leg, an entry with both displayed flags
                // false is added and the parsed problem is kept.
                RaceLauncherButton.ProblemDisplayedStatuses.Add(legKey, status);
            }
        }
        else
        {
            string legKey = string.Format("{0}_{1}", this.raceId, this.legNum);
            ProblemDisplayedStatus status = new ProblemDisplayedStatus();
            if (RaceLauncherButton.ProblemDisplayedStatuses.TryGetValue(legKey, out status))
            {
                //bad sail reparing
                if (status.ForceBadSail == true)
                {
                    status.ForceBadSail = false;
                    // With no problem from the server, a pending ForceBadSail flag turns this
                    // parse into badSail once and is cleared.
                    this.problem = RaceProblem.badSail;
                }
            }
        }

        // free wind hours
        if (!dictRoot.TryGetValue("freeWindHours", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.freeWeatherHours))
        {
            // Read from the freeWindHours key; missing or unparsable means 0.
            this.freeWeatherHours = 0;
        }

        // skin discount
        if (!dictRoot.TryGetValue("skinDiscount", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.skinDiscount))
        {
            this.skinDiscount = 0;
        }

        if (!dictRoot.TryGetValue("vsrRank", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.vsrRank))
        {
            this.vsrRank = 0;
        }

        if (!dictRoot.TryGetValue("challenge", out val) || val == null ||
            !bool.TryParse(val.ToString(), out this.challenge))
        {
            // Also drives IsRankingFinal, so a missing value makes finality depend on status
            // alone.
            this.challenge = false;
        }

        if (!dictRoot.TryGetValue("payPerPlay", out val) || val == null ||
            !bool.TryParse(val.ToString(), out this.payPerPlay))
        {
            this.payPerPlay = false;
        }

        // Read from the descriptionKey key, not challengeLocKey.
        this.challengeLocKey = dictRoot.TryGetValue("descriptionKey", out val) && val != null ?
            val.ToString() : string.Empty;

        // rank
        if (!dictRoot.TryGetValue("rank", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.rank))
        {
            this.rank = 0;
        }

        // state
        if (!dictRoot.TryGetValue("state", out val) || val == null ||
            !EnumExtensions.TryParse<StateInRace>(this.state, val.ToString(), out this.state))
        {
            // Missing or unknown state falls back to none.
            this.state = StateInRace.none;
        }
        

        // nb registered
        if (!dictRoot.TryGetValue("nbRegistered", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.nbRegistered))
        {
            this.nbRegistered = 0;
        }

        // nb total skippers
        if (!dictRoot.TryGetValue("nbTotalSkippers", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.nbTotalSkippers))
        {
            this.nbTotalSkippers = 0;
        }
        else if (this.nbTotalSkippers < this.nbRegistered)
        {
            // Keeps the real total from being below the registered count, e.g. nbRegistered 500
            // with nbTotalSkippers 300 stores 500.
            this.nbTotalSkippers = this.nbRegistered;
        }

        // free credits
        if (!dictRoot.TryGetValue("freeCredits", out val) || val == null ||
            !int.TryParse(val.ToString(), out this.freeCredits))
        {
            this.freeCredits = 0;
        }

        // hasPendingPayment
        if (!dictRoot.TryGetValue("hasPendingPayment", out val) || val == null ||
            !bool.TryParse(val.ToString(), out this.hasPendingPayment))
        {
            this.hasPendingPayment = false;
        }

        // Reset before reading so a payload without branding leaves an empty id and
        // LegBrandingImageUrl returns null.
        this.branding = default(DataBranding);

        if (dictRoot.TryGetValue("branding", out val))
        {
            // A branding value that is not a dictionary is passed on as null.
            this.branding.FromJsonDict(dictRoot["branding"] as Dictionary<string, object>);
        }


        // Reset first so a missing or non-dictionary specialIcons yields false for both flags.
        this.raceLogo = false;
        this.raceBranding = false;

        if (dictRoot.TryGetValue("specialIcons", out val))
        {
            Dictionary<string, object> specialIcons = val as Dictionary<string, object>;
            if (specialIcons != null)
            {
                if (!specialIcons.TryGetValue("raceLogo", out val) || val == null ||
                    !bool.TryParse(val.ToString(), out this.raceLogo))
                {
                    this.raceLogo = false;
                }

                if (!specialIcons.TryGetValue("raceBranding", out val) || val == null ||
                    !bool.TryParse(val.ToString(), out this.raceBranding))
                {
                    this.raceBranding = false;
                }

                // The link fields are only assigned inside this branch and become empty strings
                // when their keys are absent.
                this.raceLogoLink = specialIcons.TryGetValue("raceLogoLink", out val) && val != null ?
                    val.ToString() : string.Empty;

                this.raceBrandingLink = specialIcons.TryGetValue("raceBrandingLink", out val) && val != null ?
                    val.ToString() : string.Empty;
            }
        }

        if (!dictRoot.TryGetValue("unlimitedCards", out val) || val == null ||
            !bool.TryParse(val.ToString(), out this.unlimitedCards))
        {
            this.unlimitedCards = false;
        }

        // Absent key gives a null record; a present value that is not a dictionary is passed on as
        // null.
        this.record = dictRoot.TryGetValue("record", out val) ?
            Services.GameSparks.RecordInfos.FromJsonDict(val as Dictionary<string, object>, null) : null;

        this.RaceLegInfosDetails = default(RaceLegInfosDetails);
        this.RaceLegInfosDetails.RaceTitle = this.legName;
        this.RaceLegInfosDetails.TotalNumSkippers = this.nbTotalSkippers;
        this.RaceLegInfosDetails.FullpackSkinDiscountCredits = this.skinDiscount;

        // Estimated time
        float estTimeDays;
        if (!dictRoot.TryGetValue("estimatedTime", out val) || val == null ||
            !float.TryParse(val.ToString(), out estTimeDays))
        {
            this.RaceLegInfosDetails.TotalTimeS = 0;
        }
        else
        {
            // Payload gives days; e.g. 1.5 days becomes 1.5 * 24 * 3600 = 129600 seconds,
            // truncated by the cast.
            this.RaceLegInfosDetails.TotalTimeS = (long)(estTimeDays * 24.0 * 3600.0);
        }

        this.estimatedTime = RaceLegInfosDetails.TotalTimeS;

        // Estimated length
        float estLength;
        if (!dictRoot.TryGetValue("estimatedLength", out val) || val == null ||
            !float.TryParse(val.ToString(), out estLength))
        {
            this.RaceLegInfosDetails.TotalDistanceMilesEstimated = 0;
        }
        else
        {
            // Rounded to whole miles, e.g. 2450.6 gives 2451.
            this.RaceLegInfosDetails.TotalDistanceMilesEstimated = Mathf.RoundToInt(estLength);
        }

        if (!dictRoot.TryGetValue("distanceFromStart", out val) || val == null ||
            !float.TryParse(val.ToString(), out this.RaceLegInfosDetails.DoneDistanceMiles))
        {
            this.RaceLegInfosDetails.DoneDistanceMiles = 0f;
        }

        if (!dictRoot.TryGetValue("distanceToEnd", out val) || val == null ||
            !float.TryParse(val.ToString(), out this.RaceLegInfosDetails.RemaingDistanceMiles))
        {
            // Remaining distance falls back to 1 while done distance falls back to 0.
            this.RaceLegInfosDetails.RemaingDistanceMiles = 1f;
        }

        // Start
        this.RaceLegInfosDetails.LocalStart = default(RaceLegInfosDetails.Local);

        Dictionary<string, object> start;
        if (dictRoot.TryGetValue("start", out val))
        {
            start = val as Dictionary<string, object>;
            if (start != null)
            {
                if (start.TryGetValue("countryFlag", out val))
                {
                    this.RaceLegInfosDetails.LocalStart.CountryCodeFlag = val.ToString();
                }

                if (start.TryGetValue("countryCode", out val))
                {
                    this.RaceLegInfosDetails.LocalStart.CountryCodeDisplay = val.ToString();
                }

                if (!start.TryGetValue("heading", out val) || val == null ||
                    !float.TryParse(val.ToString(), out this.RaceLegInfosDetails.LocalStart.Heading))
                {
                    // Missing or unparsable heading falls back to 0.
                    this.RaceLegInfosDetails.LocalStart.Heading = 0f;
                }

                long ts;
                if (start.TryGetValue("date", out val) && val != null &&
                    long.TryParse(val.ToString(), out ts))
                {
                    if (this.startDate == 0)
                    {
                        // Only fills startDate when the top-level key left it at 0; a top-level
                        // value always wins.
                        this.startDate = ts;
                    }

                    ts /= 1000; // ms => s
                    // StartDateTS stays at its default when the start date is missing, since the
                    // details were reset above.
                    this.RaceLegInfosDetails.StartDateTS = ts;
                }

                if (start.TryGetValue("name", out val))
                {
                    this.RaceLegInfosDetails.LocalStart.CityName = val.ToString();
                }

                float start_lon_f, start_lat_f;
                if (start.TryGetValue("lon", out val) && val != null &&
                    float.TryParse(val.ToString(), out start_lon_f) && !float.IsNaN(start_lon_f) &&
                    start.TryGetValue("lat", out val) && val != null &&
                    float.TryParse(val.ToString(), out start_lat_f) && !float.IsNaN(start_lat_f))
                {
                    // Stored as (x = longitude, y = latitude); both values must parse and be
                    // non-NaN.
                    this.RaceLegInfosDetails.LocalStart.Coord = new Vector2(start_lon_f, start_lat_f);
                }
                else
                {
                    // NaN marks unknown coordinates; when the start entry is absent altogether,
                    // Coord keeps its default (0, 0) instead.
                    this.RaceLegInfosDetails.LocalStart.Coord = new Vector2(float.NaN, float.NaN);
                }
            }
        }

        // Finish
        this.RaceLegInfosDetails.LocalFinish = default(RaceLegInfosDetails.Local);

        if (dictRoot.TryGetValue("end", out val))
        {
            // The start variable is reused to read the end sub-object, with the same keys.
            start = val as Dictionary<string, object>;
            if (start != null)
            {
                if (start.TryGetValue("countryFlag", out val))
                {
                    this.RaceLegInfosDetails.LocalFinish.CountryCodeFlag = val.ToString();
                }

                if (start.TryGetValue("countryCode", out val))
                {
                    this.RaceLegInfosDetails.LocalFinish.CountryCodeDisplay = val.ToString();
                }

                if (!start.TryGetValue("heading", out val) || val == null ||
                    !float.TryParse(val.ToString(), out this.RaceLegInfosDetails.LocalFinish.Heading))
                {
                    this.RaceLegInfosDetails.LocalFinish.Heading = 0f;
                }

                long ts;
                if (start.TryGetValue("date", out val) && val != null &&
                    long.TryParse(val.ToString(), out ts))
                {
                    ts /= 1000; // ms => s
                    // The end date fills CloseDateTS only; unlike the start date it never touches
                    // startDate.
                    this.RaceLegInfosDetails.CloseDateTS = ts;
                }

                if (start.TryGetValue("name", out val))
                {
                    this.RaceLegInfosDetails.LocalFinish.CityName = val.ToString();
                }

                float start_lon_f, start_lat_f;
                if (start.TryGetValue("lon", out val) && val != null &&
                    float.TryParse(val.ToString(), out start_lon_f) && !float.IsNaN(start_lon_f) &&
                    start.TryGetValue("lat", out val) && val != null &&
                    float.TryParse(val.ToString(), out start_lat_f) && !float.IsNaN(start_lat_f))
                {
                    this.RaceLegInfosDetails.LocalFinish.Coord = new Vector2(start_lon_f, start_lat_f);
                }
                else
                {
                    // NaN marks unknown finish coordinates, as for the start.
                    this.RaceLegInfosDetails.LocalFinish.Coord = new Vector2(float.NaN, float.NaN);
                }
            }
        }

        if (!dictRoot.TryGetValue("hasCode", out val) || val == null ||
            !bool.TryParse(val.ToString(), out this.hasCode))
        {
            // Missing or unparsable hasCode means no password is required.
            this.hasCode = false;
        }

        val = null;

        // Reached whenever raceId parsed; every other key has a fallback, so it does not make the
        // parse fail.
        return true;
    }

    public override string ToString()
    {
        // Debug summary of a subset of fields; it evaluates RaceImageUrl and LegBrandingImageUrl,
        // so it reads Game.ServerSettings.
        StringBuilder stringBuilder = new StringBuilder("{ ");
        stringBuilder.AppendFormat("Race Id : {0}", this.raceId);
        stringBuilder.AppendFormat(", Leg Num : {0}", this.legNum);
        stringBuilder.AppendFormat(", State : {0}", this.state);
        stringBuilder.AppendFormat(", Problem : {0}", this.problem);
        stringBuilder.AppendFormat(", Rank : {0}", this.rank);
        stringBuilder.AppendFormat(", VSR Rank : {0}", this.vsrRank);
        stringBuilder.AppendFormat(", Race Name : {0}", this.raceName);
        stringBuilder.AppendFormat(", Leg Name : {0}", this.legName);
        stringBuilder.AppendFormat(", Organizer : {0}", this.organizer);
        stringBuilder.AppendFormat(", Status : {0}", this.status);
        stringBuilder.AppendFormat(", Start Date : {0}", this.startDate);
        stringBuilder.AppendFormat(", Race Type : {0}", this.raceType);
        stringBuilder.AppendFormat(", NB registered : {0}", this.nbRegistered);
        stringBuilder.AppendFormat(", Free credits : {0}", this.freeCredits);
        stringBuilder.AppendFormat(", Last Update : {0}", this.lastUpdate);
        stringBuilder.AppendFormat(", Branding : {0}", this.branding);
        stringBuilder.AppendFormat(", RaceImageUrl : {0}", this.RaceImageUrl);
        stringBuilder.AppendFormat(", LegBrandingImageUrl : {0}", this.LegBrandingImageUrl);
        stringBuilder.AppendFormat(", hasPendingPayment : {0}", this.hasPendingPayment);
        stringBuilder.AppendFormat(", raceLogo : {0}", this.raceLogo);
        stringBuilder.AppendFormat(", raceBranding : {0}", this.raceBranding);
        stringBuilder.AppendFormat(", has code : {0}", this.hasCode);
        stringBuilder.AppendFormat(", Boat : {0}", this.boat);
        stringBuilder.Append(" }");
        return stringBuilder.ToString();
    }
}
