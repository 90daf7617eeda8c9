/*
 * Holds one boat's race state as a serializable record: FromJsonDict fills it from an already
 * parsed JSON dictionary, FromDefault resets it, and read-only properties derive unit conversions,
 * timer gaps and option checks from the stored fields. FromJsonDict reads each key with
 * TryGetValue, turns the value to text and parses it, and falls back to a default when a key is
 * missing or does not parse. It returns false only for a null root or a missing or unparseable
 * heading. In that case the fields read before heading are already overwritten and the ones after
 * it keep their previous values. When a record block parses and the current FSM state is an
 * in-game state on the same record race, the record is also pushed into the race infos of that
 * state and of the viewer and loading states.
 */
using GameSparks.Api.Messages;
using Services.GameSparks;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class DataBoatState
{
    public const string DefaultAssetBundleName = "zennoza";

    #region [Public members]

    /// <summary>
    /// Carries user_id, which IsValid requires to be non-empty, and race_id, which FromJsonDict
    /// compares with the running race before it shares the record.
    /// </summary>
    public _Id _id;

    public BoatInfos boat;

    public DataBranding branding;

    /// <summary>
    /// Bit flags built by OR-ing every name in the JSON "options" list. They are read by
    /// NumOptionBought, HasOption and IsFullOption.
    /// </summary>
    public BoatOptionType options;

    public StateInRace state;

    public string type;

    public Pos pos;

    public float heading;

    /// <summary>
    /// Null when the "twa" key is missing or does not parse, because FromJsonDict resets it to null
    /// before reading. FromDefault sets it to 0 instead.
    /// </summary>
    public float? twa;

    /// <summary>
    /// Null when missing or unparseable after FromJsonDict. twsInKm returns 0 in that case.
    /// </summary>
    public float? tws;

    public float twd;

    /// <summary>
    /// Filled from the JSON key "speed", not "speedKnots". speedKm converts it.
    /// </summary>
    public float speedKnots;

    public float? distanceFromStart;

    public float? distanceToEnd;

    public int priceLevel;

    public int credits;

    public int rank;

    public string displayName;

    /// <summary>
    /// Kept at 1 or more. FromJsonDict replaces a missing, unparseable, zero or negative value with
    /// 1, and FromDefault also uses 1.
    /// </summary>
    public int nextWpIdx;

    public DataCardDeck cardDeck;

    /// <summary>
    /// Only stored when the parsed value is positive, otherwise null. LegStartDateS gives it
    /// divided by 1000.
    /// </summary>
    public long? legStartDate;

    public List<int> gateGroupCounters = new List<int>();

    /// <summary>
    /// -1 marks "no early-bird period". Any missing, unparseable, zero or negative value becomes
    /// -1, so consumers test for &gt; 0.
    /// </summary>
    public long earlyBirdLimit;

    /// <summary>
    /// Read as a float, raised to 1 when below 1, then cast to the enum.
    /// </summary>
    public Constants.SailsId sail;

    public bool isRegulated;

    public bool aground;

    /// <summary>
    /// Only read from JSON when isRegulated parsed as true. Otherwise it is forced to 0.
    /// </summary>
    public float twaAuto;

    /// <summary>
    /// Positive value or null. Zero, negative and unparseable inputs all become null.
    /// </summary>
    public long? stealthMode;

    public long? tsNextAvailableStealth;

    /// <summary>
    /// Stored as received: it is not divided by 1000, unlike the tack, gybe and sail-change
    /// timestamps. Only 0 is turned into null.
    /// </summary>
    public long? tsEndOfAutoSail;

    /// <summary>
    /// Stored divided by 1000, with integer division, after parsing. It is 0 when missing or
    /// unparseable.
    /// </summary>
    public long lastCalcDate;

    /// <summary>
    /// Filled from the JSON key "fullOptions".
    /// </summary>
    public bool fullpack;

    public bool isMultiLeg;

    public long? tsEndOfTack;

    public long? tsEndOfGybe;

    public long? tsEndOfSailChange;

    public RegPack regPack;

    public DataCardDeck welcomePack;

    public string realBoatName;

    public string realSkipperName;

    public string realSkipperCountry;

    /// <summary>
    /// Parsed from extendedInfos.rank with float.Parse and truncated to int, so "12.9" gives 12.
    /// </summary>
    public int? realRank;

    public string websiteURL;

    public string facebookURL;

    public string twitterURL;

    public int? lastSeenRank;

    public long? lastSeenRankTS;

    public float distFromPlayer;

    public bool flagFollowed;

    public bool flagTeam;

    public bool flagNear;

    /// <summary>
    /// Null when the JSON has no "record" key. Otherwise it is built by RecordInfos.FromJsonDict
    /// with this boat state passed in.
    /// </summary>
    public RecordInfos record;

    /// <summary>
    /// Created only when earlyBirdLimit is positive, and set back to null on every FromJsonDict
    /// call that has no valid limit.
    /// </summary>
    public Timer earlyBirdTimer;

    #endregion

    #region [Public Methods]

    /// <summary>
    /// Multiplies knots by 1.852, so a tws of 10 gives 18.52. A null tws gives 0 rather than null.
    /// </summary>
    public float twsInKm
    {
        get
        {
            if (tws.HasValue)
                return tws.Value * 1.852f;
            else
                return 0;
        }
    }

    /// <summary>
    /// Same 1.852 factor applied to speedKnots, so 20 knots gives 37.04.
    /// </summary>
    public float speedKm
    {
        get
        {
            return speedKnots * 1.852f;
        }
    }

    /// <summary>
    /// Integer division by 1000, so 5,500 gives 5. Stays null when legStartDate is null.
    /// </summary>
    public long? LegStartDateS
    {
        get
        {
            if (legStartDate.HasValue)
            {
                return (legStartDate.Value / 1000);
            }
            return null;
        }
    }

    /// <summary>
    /// Divides the stored limit by 1000 and subtracts the server's current Unix time, so a limit of
    /// 2,000,000 with a server time of 1,500 gives 500. It is -1 when no limit is set, and it also
    /// goes negative once the limit has passed, so only a positive result means time remains.
    /// </summary>
    public long LongEarlyBirdDiff
    {
        get
        {
            if (earlyBirdLimit > 0)
            {
                long tsDiff = (earlyBirdLimit / 1000) - TimeUtils.UnixTimeStampNowServer;
                return tsDiff;
            }
            return -1;
        }
    }

    /// <summary>
    /// Counts only the eight named flags, one per set bit. Options foil|skin give 2, and flags
    /// outside these eight are not counted.
    /// </summary>
    public int NumOptionBought
    {
        get
        {
            int result = 0;

            if ((options & BoatOptionType.foil) != 0)
                result++;

            if ((options & BoatOptionType.heavy) != 0)
                result++;

            if ((options & BoatOptionType.hull) != 0)
                result++;

            if ((options & BoatOptionType.light) != 0)
                result++;

            if ((options & BoatOptionType.radio) != 0)
                result++;

            if ((options & BoatOptionType.reach) != 0)
                result++;

            if ((options & BoatOptionType.skin) != 0)
                result++;

            if ((options & BoatOptionType.winch) != 0)
                result++;

            return result;
        }
    }

    /// <summary>
    /// True only while early-bird time remains and the boat lacks at least one non-skin option.
    /// IsFullOption is called without skin checking here.
    /// </summary>
    public bool IsEarlyBirdActive
    {
        get
        {
            return this.LongEarlyBirdDiff > 0 && !IsFullOption();
        }
    }

    /// <summary>
    /// Forwards to regPack's next timer, so it depends on regPack having been filled by
    /// FromJsonDict or set by FromDefault.
    /// </summary>
    public long UntilNextRegPack
    {
        get
        {
            return this.regPack.NextTimer.SecondsToEnd;
        }
    }

    /// <summary>
    /// Checks that a user id is set, heading is a number, and the boat and position report
    /// themselves valid. Any single failure returns false.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (string.IsNullOrEmpty(_id.user_id))
                return false;

            if (float.IsNaN(this.heading))
                return false;

            if (!boat.IsValid)
                return false;

            if (!pos.IsValid)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Resets the state to a fresh boat. Unlike FromJsonDict, it sets twa, tws, distances and
    /// realRank to 0 rather than null. It leaves cardDeck, welcomePack, legStartDate,
    /// earlyBirdTimer and distFromPlayer untouched.
    /// </summary>
    public void FromDefault()
    {
        boat.FromDefault();
        branding = default(DataBranding);
        options = BoatOptionType.NONE;
        this.state = StateInRace.none;
        this.pos = default(Pos);
        this.heading = 0;
        this.twa = 0;
        this.twd = 0;
        this.tws = 0;
        this.gateGroupCounters = new List<int>();
        this.sail = Constants.SailsId.Jib;
        this.isRegulated = false;
        aground = false;
        twaAuto = 0;
        priceLevel = 0;
        credits = 0;
        rank = 0;
        nextWpIdx = 1;
        speedKnots = 0;
        distanceFromStart = 0f;
        distanceToEnd = 0f;
        stealthMode = null;
        tsNextAvailableStealth = null;
        lastCalcDate = 0;
        tsEndOfAutoSail = null;
        tsEndOfGybe = null;
        tsEndOfTack = null;
        tsEndOfSailChange = null;
        this._id.FromDefault();
        this.type = string.Empty;
        this.realBoatName = string.Empty;
        this.realSkipperName = string.Empty;
        this.realSkipperCountry = string.Empty;
        this.realRank = 0;
        this.record = null;
        this.displayName = string.Empty;
        this.websiteURL = string.Empty;
        this.facebookURL = string.Empty;
        this.twitterURL = string.Empty;
        this.lastSeenRank = null;
        this.lastSeenRankTS = null;
        this.flagFollowed = false;
        this.flagTeam = false;
        this.flagNear = false;
        this.isMultiLeg = false;
        this.fullpack = false;
        this.earlyBirdLimit = -1;
        this.regPack = default(RegPack);
    }

    /// <summary>
    /// Parses one boat entry. Most keys are reset or defaulted on every call, but branding,
    /// displayName, state, cards, regPack, extendedInfos, social and last_seen_rank keep their
    /// previous values when their key is absent. Calling it again on the same instance therefore
    /// mixes old and new data for those fields.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        object value = null;
        if (dictRoot == null)
        {
            return false;
        }

        // A missing or null "boat" entry resets the boat to defaults instead of keeping the old
        // one.
        if (dictRoot.TryGetValue("boat", out value) && value != null)
        {
            boat.FromJsonDict(value as Dictionary<string, object>);
        }
        else
        {
            boat.FromDefault();
        }

        // With no "branding" key the previous branding is kept, since branding is not reset here.
        if (dictRoot.TryGetValue("branding", out value) && value != null)
        {
            branding.FromJsonDict(value as Dictionary<string, object>);
        }

        // Cleared first so that no field of a previous id survives a partial parse.
        _id = default(_Id);

        if (dictRoot.TryGetValue("_id", out value) && value != null)
        {
            _id.FromJsonDict(value as Dictionary<string, object>);
        }
        else
        {
            _id.FromDefault();
        }

        if (dictRoot.TryGetValue("displayName", out value) && value != null)
        {
            this.displayName = value.ToString();
        }

        // The list is looked up again by indexer only after TryGetValue confirmed a non-null
        // value. A value that is not a list leaves optionsList null and options at NONE.
        List<object> optionsList = null;
        if (dictRoot.TryGetValue("options", out value) && value != null)
        {
            optionsList = dictRoot["options"] as List<object>;
        }

        // Rebuilt from NONE on every call, so ["foil","skin"] gives exactly foil|skin whatever was
        // set before.
        options = BoatOptionType.NONE;
        if (optionsList != null && optionsList.Count > 0)
        {
            for (int i = 0; i < optionsList.Count; i++)
            {
                BoatOptionType optType = BoatOptionType.NONE;
                EnumExtensions.TryParse<BoatOptionType>(optType, optionsList[i].ToString(), out optType);
                options |= optType;
            }
        }

        // With no "state" key the previous state is kept.
        if (dictRoot.TryGetValue("state", out value) && value != null)
        {
            EnumExtensions.TryParse<StateInRace>(state, value.ToString(), out this.state);
        }

        // Anything missing or rejected by PlayerStatus.IsValid becomes "normal".
        if (dictRoot.TryGetValue("type", out value) && value != null && PlayerStatus.IsValid(value.ToString()))
        {
            this.type = value.ToString();
        }
        else
        {
            this.type = "normal";
        }

        // bool.TryParse accepts "True" and "false" regardless of case, and a boxed bool prints as
        // "True" or "False", so both JSON booleans and strings parse.
        if (dictRoot.TryGetValue("followed", out value) && value != null)
        {
            if (!bool.TryParse(value.ToString(), out this.flagFollowed))
            {
                this.flagFollowed = false;
            }
        }
        else
        {
            flagFollowed = false;
        }

        if (dictRoot.TryGetValue("team", out value) && value != null)
        {
            if (!bool.TryParse(value.ToString(), out this.flagTeam))
            {
                this.flagTeam = false;
            }
        }
        else
        {
            flagTeam = false;
        }

        // Reset before parsing, so a missing or non-dictionary "pos" leaves the default position.
        // IsValid may then reject the boat.
        pos = default(Pos);
        Dictionary<string, object> posList = null;

        if (dictRoot.ContainsKey("pos"))
        {
            posList = dictRoot["pos"] as Dictionary<string, object>;
        }

        if (posList != null)
        {
            pos.FromJsonDict(posList);
        }

        // heading is the only required key. Failing here returns before the remaining keys are
        // read.
        if (dictRoot.TryGetValue("heading", out value) && value != null)
        {
            if (!float.TryParse(value.ToString(), out this.heading))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        // Reset each call, so only a positive parsed value survives.
        this.legStartDate = default(long?);
        long tick = 0;
        if (dictRoot.TryGetValue("legStartDate", out value) && value != null)
        {
            if (long.TryParse(value.ToString(), out tick) && tick > 0)
            {
                this.legStartDate = tick;
            }
        }

        if (dictRoot.TryGetValue("priceLevel", out value) && value != null)
        {
            if (!int.TryParse(value.ToString(), out this.priceLevel))
            {
                this.priceLevel = 0;
            }
        }
        else
        {
            this.priceLevel = 0;
        }

        if (dictRoot.TryGetValue("credits", out value) && value != null)
        {
            if (!int.TryParse(value.ToString(), out this.credits))
            {
                this.credits = 0;
            }
        }
        else
        {
            this.credits = 0;
        }

        if (dictRoot.TryGetValue("rank", out value) && value != null)
        {
            if (!int.TryParse(value.ToString(), out this.rank))
            {
                this.rank = 0;
            }
        }
        else
        {
            this.rank = 0;
        }

        // A parsed value of 0 or less is raised to 1, so the index never points below the first
        // waypoint.
        if (dictRoot.TryGetValue("nextWpIdx", out value) && value != null)
        {
            if (!int.TryParse(value.ToString(), out this.nextWpIdx))
            {
                this.nextWpIdx = 1;
            }
            else
            {
                if (this.nextWpIdx <= 0)
                {
                    this.nextWpIdx = 1;
                }
            }
        }
        else
        {
            this.nextWpIdx = 1;
        }

        // Parsed through a local so that a failed parse leaves null rather than 0.
        this.twa = default(float?);
        if (dictRoot.TryGetValue("twa", out value) && value != null)
        {
            float tmpTwa = 0;
            if (float.TryParse(value.ToString(), out tmpTwa))
            {
                this.twa = tmpTwa;
            }
        }

        this.tws = default(float?);
        if (dictRoot.TryGetValue("tws", out value) && value != null)
        {
            float tmpTws = 0;
            if (float.TryParse(value.ToString(), out tmpTws))
            {
                this.tws = tmpTws;
            }
        }

        if (dictRoot.TryGetValue("twd", out value) && value != null)
        {
            if (!float.TryParse(value.ToString(), out this.twd))
            {
                this.twd = 0;
            }
        }
        else
        {
            this.twd = 0;
        }


        // The card deck is only replaced when "cards" is present. Otherwise the previous deck
        // stays.
        if (dictRoot.ContainsKey("cards"))
        {
            cardDeck.FromJsonDict(dictRoot["cards"] as Dictionary<string, object>);
        }

        // long.TryParse writes 0 into the field on failure, and the <= 0 test then turns that into
        // -1.
        if (dictRoot.TryGetValue("earlyBirdLimit", out value) && value != null)
        {
            if (!long.TryParse(value.ToString(), out this.earlyBirdLimit) || this.earlyBirdLimit <= 0)
            {
                this.earlyBirdLimit = -1;
            }
        }
        else
        {
            this.earlyBirdLimit = -1;
        }

        // Rebuilt from the limit just parsed, so the timer always matches earlyBirdLimit after
        // this call.
        if (this.earlyBirdLimit > 0)
        {
            this.earlyBirdTimer = new Timer(this.earlyBirdLimit, true);
        }
        else
        {
            this.earlyBirdTimer = null;
        }

        // "0" or a missing value gives 1, and "2.7" gives 2 after the cast truncates.
        float tmpF = 0;
        if (dictRoot.TryGetValue("sail", out value) && value != null)
        {
            if (!float.TryParse(value.ToString(), out tmpF) || tmpF < 1)
            {
                tmpF = 1;
            }
        }
        else
        {
            tmpF = 1;
        }

        this.sail = (Constants.SailsId)tmpF;

        // When the key is missing or unparseable, isRegulated is false and twaAuto is 0. twaAuto
        // is only taken from JSON for a regulated boat.
        if (dictRoot.TryGetValue("isRegulated", out value) && value != null && bool.TryParse(value.ToString(), out this.isRegulated))
        {
            if (isRegulated)
            {
                if (dictRoot.TryGetValue("twaAuto", out value) && value != null)
                {
                    if (!float.TryParse(value.ToString(), out twaAuto))
                    {
                        twaAuto = 0;
                    }
                }
                else
                {
                    twaAuto = 0;
                }
            }
            else
            {
                twaAuto = 0;
            }
        }
        else
        {
            isRegulated = false;
            twaAuto = 0;
        }

        if (dictRoot.TryGetValue("aground", out value) && value != null)
        {
            if (!bool.TryParse(value.ToString(), out aground))
            {
                aground = false;
            }
        }
        else
        {
            aground = false;
        }

        if (dictRoot.TryGetValue("fullOptions", out value) && value != null)
        {
            if (!bool.TryParse(value.ToString(), out this.fullpack))
            {
                this.fullpack = false;
            }
        }
        else
        {
            this.fullpack = false;
        }

        if (dictRoot.TryGetValue("isMultiLeg", out value) && value != null)
        {
            if (!bool.TryParse(value.ToString(), out this.isMultiLeg))
            {
                this.isMultiLeg = false;
            }
        }
        else
        {
            this.isMultiLeg = false;
        }

        if (dictRoot.TryGetValue("speed", out value) && value != null)
        {
            if (!float.TryParse(value.ToString(), out this.speedKnots))
            {
                this.speedKnots = 0;
            }
        }
        else
        {
            this.speedKnots = 0;
        }

        // Nulls rather than zeros when missing, so callers can tell "unknown" from zero distance.
        distanceFromStart = null;
        float tmpSF;
        if (dictRoot.TryGetValue("distanceFromStart", out value) && value != null)
        {
            if (float.TryParse(value.ToString(), out tmpSF))
                distanceFromStart = tmpSF;
        }

        distanceToEnd = null;
        float tmpEF;
        if (dictRoot.TryGetValue("distanceToEnd", out value) && value != null)
        {
            if (float.TryParse(value.ToString(), out tmpEF))
                distanceToEnd = tmpEF;
        }

        // Only a positive value is kept. All other outcomes leave null.
        stealthMode = null;
        long tmp;
        if (dictRoot.TryGetValue("stealthMode", out value) && value != null)
        {
            if (long.TryParse(value.ToString(), out tmp))
            {
                if (tmp > 0)
                {
                    stealthMode = tmp;
                }
                else
                {
                    stealthMode = null;
                }
            }
            else
            {
                stealthMode = null;
            }
        }
        else
        {
            stealthMode = null;
        }

        // Same rule as stealthMode: only a positive value is kept.
        tsNextAvailableStealth = null;
        if (dictRoot.TryGetValue("tsNextAvailableStealth", out value) && value != null)
        {
            if (long.TryParse(value.ToString(), out tmp))
            {
                if (tmp > 0)
                {
                    tsNextAvailableStealth = tmp;
                }
                else
                {
                    tsNextAvailableStealth = null;
                }
            }
            else
            {
                tsNextAvailableStealth = null;
            }
        }
        else
        {
            tsNextAvailableStealth = null;
        }

        // Any non-zero value is kept, negative ones included, and it is stored without dividing by
        // 1000.
        long tmpAS;
        if (dictRoot.TryGetValue("tsEndOfAutoSail", out value) && value != null)
        {
            if (long.TryParse(value.ToString(), out tmpAS) && tmpAS != 0)
            {
                tsEndOfAutoSail = tmpAS;
            }
            else
            {
                tsEndOfAutoSail = null;
            }
        }
        else
        {
            tsEndOfAutoSail = null;
        }

        long tmpAG;
        // Stored divided by 1000 with integer division, so 12,345 gives 12. Zero or unparseable
        // gives null.
        if (dictRoot.TryGetValue("tsEndOfGybe", out value) && value != null)
        {
            if (long.TryParse(value.ToString(), out tmpAG) && tmpAG != 0)
            {
                tsEndOfGybe = tmpAG / 1000;
            }
            else
            {
                tsEndOfGybe = null;
            }
        }
        else
        {
            tsEndOfGybe = null;
        }

        long tmpAT;
        // Same conversion as tsEndOfGybe: non-zero values are divided by 1000.
        if (dictRoot.TryGetValue("tsEndOfTack", out value) && value != null)
        {
            if (long.TryParse(value.ToString(), out tmpAT) && tmpAT != 0)
            {
                tsEndOfTack = tmpAT / 1000;
            }
            else
            {
                tsEndOfTack = null;
            }
        }
        else
        {
            tsEndOfTack = null;
        }

        long tmpSC;
        // Same conversion as tsEndOfGybe and tsEndOfTack.
        if (dictRoot.TryGetValue("tsEndOfSailChange", out value) && value != null)
        {
            if (long.TryParse(value.ToString(), out tmpSC) && tmpSC != 0)
            {
                tsEndOfSailChange = tmpSC / 1000;
            }
            else
            {
                tsEndOfSailChange = null;
            }
        }
        else
        {
            tsEndOfSailChange = null;
        }

        // The parse writes into the field, and it is then divided by 1000, so 9,999 gives 9.
        if (dictRoot.TryGetValue("lastCalcDate", out value) && value != null)
        {
            if (!long.TryParse(value.ToString(), out this.lastCalcDate))
            {
                lastCalcDate = 0;
            }
            else
            {
                lastCalcDate = lastCalcDate / 1000;
            }
        }
        else
        {
            lastCalcDate = 0;
        }

        // Rebuilt on every call. Entries that do not parse as int are skipped, so ["3","x","5"]
        // gives [3,5].
        this.gateGroupCounters = new List<int>();
        Int32 cge;
        if (dictRoot.ContainsKey("gateGroupCounters"))
        {
            List<object> objCGE = dictRoot["gateGroupCounters"] as List<object>;
            if (objCGE != null && objCGE.Count > 0)
            {
                foreach (var item in objCGE)
                {
                    if (int.TryParse(item.ToString(), out cge))
                    {
                        this.gateGroupCounters.Add(cge);
                    }
                }
            }
        }

        // regPack is only replaced when the key exists.
        if (dictRoot.ContainsKey("regPack"))
        {
            regPack.FromJsonDict(dictRoot["regPack"] as Dictionary<string, object>);
        }

        // Cleared every call and marked as a welcome deck only when the JSON provides one.
        welcomePack = default(DataCardDeck);

        if (dictRoot.ContainsKey("welcomePack"))
        {
            welcomePack.FromJsonDict(dictRoot["welcomePack"] as Dictionary<string, object>);
            welcomePack.isWelcome = true;
        }

        // All four real-boat fields keep their previous values when "extendedInfos" is absent or
        // not a dictionary.
        if (dictRoot.ContainsKey("extendedInfos"))
        {
            Dictionary<string, object> extendedDict = dictRoot["extendedInfos"] as Dictionary<string, object>;
            if (extendedDict != null)
            {
                if (extendedDict.TryGetValue("boatName", out value) && value != null)
                    this.realBoatName = value.ToString();
                else
                    this.realBoatName = string.Empty;

                if (extendedDict.TryGetValue("skipperName", out value) && value != null)
                    this.realSkipperName = value.ToString();
                else
                    this.realSkipperName = string.Empty;

                if (extendedDict.TryGetValue("skipperCountry", out value) && value != null)
					this.realSkipperCountry = value.ToString();
				else
					this.realSkipperCountry = string.Empty;

                if (extendedDict.TryGetValue("rank", out value) && value != null)
                    this.realRank = (int)float.Parse(value.ToString());
                else
                    this.realRank = 0;

            }
        }

        // The three links keep their previous values when "social" is absent or not a dictionary.
        if (dictRoot.ContainsKey("social"))
        {
            Dictionary<string, object> socialDict = dictRoot["social"] as Dictionary<string, object>;
            if (socialDict != null)
            {
                if (socialDict.TryGetValue("website", out value) && value != null)
                    this.websiteURL = value.ToString();
                else
                    this.websiteURL = string.Empty;

                if (socialDict.TryGetValue("facebook", out value) && value != null)
                    this.facebookURL = value.ToString();
                else
                    this.facebookURL = string.Empty;

                if (socialDict.TryGetValue("twitter", out value) && value != null)
                    this.twitterURL = value.ToString();
                else
                    this.twitterURL = string.Empty;
            }
        }

        // lastSeenRank and lastSeenRankTS are only touched when this block is a dictionary.
        if (dictRoot.ContainsKey("last_seen_rank"))
        {
            Dictionary<string, object> valueDict = dictRoot["last_seen_rank"] as Dictionary<string, object>;
            if (valueDict != null)
            {
                int seenRank;
                if (valueDict.TryGetValue("rank", out value) && value != null)
                    this.lastSeenRank = (int.TryParse(value.ToString(), out seenRank) && this.lastSeenRank != 0) ? seenRank : (int?)null;
                else
                    this.lastSeenRank = null;

                long ts;
                if (valueDict.TryGetValue("ts", out value) && value != null)
                    this.lastSeenRankTS = (long.TryParse(value.ToString(), out ts) && this.lastSeenRank != 0) ? ts : (long?)null;
                else
                    this.lastSeenRankTS = null;
            }
        }

        // A present key can still yield a null record from RecordInfos.FromJsonDict, in which case
        // nothing is shared with the game states.
        if (dictRoot.ContainsKey("record"))
        {
            this.record = RecordInfos.FromJsonDict(dictRoot["record"] as Dictionary<string, object>, this);
            if (record != null)
            {
                Game game = Game.Instance;
                FSM fsm = (game != null) ? game.FSM : null;
                // Sharing only happens while the FSM's current state is the in-game state.
                if (fsm != null && fsm.CurrState is StateInGame inGameState)
                {
                    // The boat's record is applied only to a record-type race whose id matches
                    // this boat's race_id.
                    if (inGameState.RaceInfos != null && inGameState.RaceInfos.raceType == RaceType.record && inGameState.RaceInfos.raceId == _id.race_id)
                    {
                        // On met à jour l'état avec les informations de record du bateau
                        RaceLegInfos tmpRaceInfos = inGameState.RaceInfos;
                        // The infos are copied into a local, updated, and assigned back, so every
                        // state below receives the same updated copy.
                        tmpRaceInfos.record = this.record;
                        inGameState.RaceInfos = tmpRaceInfos;
                        // États secondaires
                        StateInViewer inViewer = fsm.GetState<StateInViewer>();
                        // The viewer is only updated when it holds entry data for a race.
                        if (inViewer != null && inViewer.EnterRaceData != null)
                            inViewer.RaceInfos = tmpRaceInfos;
                        StateInGameLoading inGameLoading = fsm.GetState<StateInGameLoading>();
                        if (inGameLoading != null)
                            inGameLoading.RaceInfos = tmpRaceInfos;
                    }
                }
            }
        }
        else
        {
            this.record = null;
        }

        value = null;

        return true;
    }

    /// <summary>
    /// True when any bit of the mask is set, so a mask of several flags matches on any overlap.
    /// </summary>
    public bool HasOption(BoatOptionType option)
    {
        return (options & option) != 0 ? true : false;
    }

    /// <summary>
    /// By default skin is OR-ed in before comparing, so a boat with every option except skin still
    /// counts as full. With shouldCheckSkin true the flags must equal FULL exactly.
    /// </summary>
    public bool IsFullOption(bool shouldCheckSkin = false)
    {
        if (shouldCheckSkin)
        {
            return options == BoatOptionType.FULL;
        }
        else
        {
            return (options | BoatOptionType.skin) == BoatOptionType.FULL;
        }
    }

    /// <summary>
    /// Multi-line debug dump of most fields. The gateGroupCounters header is appended before
    /// FullPack and isMultiLeg, but its items are added after the builder chain, so they appear at
    /// the very end.
    /// </summary>
    public override string ToString()
    {
        StringBuilder s = new StringBuilder("Boat: " + this.boat + "\n")
            .Append("_id : " + this._id + "\n")
            .Append("Options: " + this.options + "\n")
            .Append(this.cardDeck.ToString() + "\n")
            .Append("Position: \n " + pos + "\n")
            .Append("branding " + branding + "\n")
            .Append("State: " + this.state + "\n")
            .Append("Heading: " + this.heading + "\n")
            .Append("PriceLevel: " + this.priceLevel + "\n")
            .Append("Credits: " + this.credits + "\n")
            .Append("Rank: " + this.rank + "\n")
            .Append("nextWpIdx: " + this.nextWpIdx + "\n")
            .Append("LegStartDate: " + this.legStartDate + "\n")
            .Append("EarlyBirdLimit: " + this.earlyBirdLimit + "\n")
            .Append("IntEarlyBirdLimit: " + this.LongEarlyBirdDiff + "\n")
            .Append("sail : " + sail + "\n")
            .Append("speed : " + this.speedKnots + "\n")
            .Append("isRegulated : " + isRegulated + "\n")
            .Append("twaAuto : " + twaAuto + "\n")
            .Append("RegPack : " + regPack + "\n")
            .Append("StealthMode : " + ((stealthMode != null) ? stealthMode.Value.ToString() : "null") + "\n")
            .Append("tsNextAvailableStealth : " + ((tsNextAvailableStealth != null) ? tsNextAvailableStealth.Value.ToString() : "null") + "\n")
            .Append("tsEndOfAutoSail : " + ((tsEndOfAutoSail != null) ? tsEndOfAutoSail.Value.ToString() : "null") + "\n")
            .Append("tsEndOfSailChange : " + ((tsEndOfSailChange != null) ? tsEndOfSailChange.Value.ToString() : "null") + "\n")
            .Append("tsEndOfGybe : " + ((tsEndOfGybe != null) ? tsEndOfGybe.Value.ToString() : "null") + "\n")
            .Append("tsEndOfTack : " + ((tsEndOfTack != null) ? tsEndOfTack.Value.ToString() : "null") + "\n")
            .AppendFormat("lastCalcDate : {0}\n", this.lastCalcDate.ToString())
            .Append("gateGroupCounters: \n")
            .Append("FullPack: " + this.fullpack + "\n")
            .Append("isMultiLeg: " + this.isMultiLeg + "\n")
            ;

        // One " - :" line per counter. An empty list prints only the header.
        foreach (Int32 item in this.gateGroupCounters)
        {
            s.Append(" - :" + item + "\n");
        }

        return s.ToString();
    }

    /// <summary>
    /// Shorter dump with identity, position, heading, rank, sail, speed and last calculation time.
    /// </summary>
    public string ToShortString()
    {
        StringBuilder s = new StringBuilder("Boat: " + this.boat + "\n")
            .Append("_id : " + this._id + "\n")
            .Append("Position: \n " + pos + "\n")
            .Append("branding " + branding + "\n")
            .Append("Heading: " + this.heading + "\n")
            .Append("Rank: " + this.rank + "\n")
            .Append("sail : " + sail + "\n")
            .Append("speed : " + this.speedKnots + "\n")
            .AppendFormat("lastCalcDate : {0}\n", this.lastCalcDate.ToString());

        return s.ToString();
    }

    #endregion
}
