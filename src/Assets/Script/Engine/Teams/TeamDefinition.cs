/*
 * Models teams and player VSR progress parsed from server responses, given either as generic JSON
 * dictionaries or as GameSparks GSData. TeamExtendedData unwraps a 'res' object and parses a
 * TeamExtendedDefinition, which extends TeamBasicDefinition with owner, members, password and
 * bans, each member parsed by TeamMember. It then derives the current user's role from the
 * GameSparks user id. The FromJsonDict methods return false when a required id or section is
 * missing, possibly leaving fields partly filled. VSRProgress reads level thresholds from
 * Game.ServerSettings.vsrLevels to compute progress within a level, and TeamUtils formats member
 * counts and localises role and access labels, with English fallbacks.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using GameSparks.Core;

public class TeamUtils
{
    /// <summary>
    /// Left-pads the count with zeros wrapped in a fully transparent rich-text colour tag, so the
    /// visible count keeps the width of max. Example: value 7 and max 50 yield
    /// '&lt;color=#00000000&gt;0&lt;/color&gt;7 / 50'. A count already as wide as max is left
    /// unchanged.
    /// </summary>
    static public string FormatNumMembers(int value, int max)
    {
        string maxStr = max.ToString();
        int formatLen = maxStr.Length;
        StringBuilder buf = new StringBuilder(value.ToString())  ;
        int l = buf.Length;
        if(l < formatLen)
        {
            // Every insert goes at index 0, so the closing tag goes in first and ends up after the
            // zeros and before the digits.
            buf.Insert(0,"</color>");
            for(; l < formatLen; l++){
                buf = buf.Insert(0, "0");
            }
            buf.Insert(0,"<color=#00000000>");
        }
        return string.Format("{0} / {1}",buf.ToString(),maxStr );
    }

    /// <summary>
    /// The English text is used when no Game instance or Localizator exists; any role other than
    /// coach or co-coach shows as member.
    /// </summary>
    static public string RoleToString(TeamRole role)
    {
        Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;
        switch (role)
        {
            case TeamRole.cocoach:
                return localizator != null ? localizator.GetLoc("vro.app.teams.RoleCoCoach", "Co-coach") : "Co-coach";
            case TeamRole.coach:
                return localizator != null ? localizator.GetLoc("vro.app.teams.RoleCoach", "Coach") : "Coach";
            default:
                return localizator != null ? localizator.GetLoc("vro.app.teams.RoleMember", "Member") : "Member";
        }
    }

    /// <summary>
    /// Restricted maps to the AccessTypePrivate localisation key; every other value, including
    /// Public, shows as open.
    /// </summary>
    static public string AccessTypeToString(TeamAccessType accessType)
    {
        Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;
        switch (accessType)
        {
            case TeamAccessType.Public:
                return localizator != null ? localizator.GetLoc("vro.app.teams.AccessTypePublic", "Open") : "Open";
            case TeamAccessType.Restricted:
                return localizator != null ? localizator.GetLoc("vro.app.teams.AccessTypePrivate", "Restricted") : "Restricted";
            default:
                return localizator != null ? localizator.GetLoc("vro.app.teams.AccessTypePublic", "Open") : "Open";
        }
    }
}

public class TeamMember
{
    public string Id;
    public string Name;
    public int VSRLevel; 
    public TeamRole Role; 
    public string Country;
    public string AvatarHash;
    public string AvatarPict;

    /// <summary>
    /// Fails only for a null dictionary or a missing or empty id; every other field is optional.
    /// The VSR level is read from vsr.current.level and stays 0 when any step is missing or is not
    /// an int.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return false;

        object o;
        Id = dictRoot.TryGetValue("id", out o) && o != null ? o.ToString() : null;
        if (string.IsNullOrEmpty(Id)) return false;

        Name = dictRoot.TryGetValue("displayName", out o) && o != null ? o.ToString() : null;
        Country = dictRoot.TryGetValue("country", out o) && o != null ? o.ToString() : null;
        // Country values shorter than two characters are treated as missing.
        if (Country != null && Country.Length < 2) Country = null;
        
        VSRLevel = 0;
        if (dictRoot.TryGetValue("vsr", out o))
        {
            Dictionary<string, object> vsrRoot = o as Dictionary<string, object>;
            Dictionary<string, object> tmpRoot;
            if (vsrRoot != null && vsrRoot.TryGetValue("current", out o))
            {

                tmpRoot = o as Dictionary<string, object>;
                if (tmpRoot != null && tmpRoot.TryGetValue("level", out o) && o != null)
                {
                    if (!int.TryParse(o.ToString(), out VSRLevel)) VSRLevel = 0;
                }
            }
        }

        AvatarHash = null;
        AvatarPict = null;
        if (dictRoot.TryGetValue("avatar", out o))
        {
            Dictionary<string, object> avatarRoot;
            if ((avatarRoot = o as Dictionary<string, object>) != null)
            {
                AvatarHash = avatarRoot.TryGetValue("gravatarHash", out o) && o != null ? o.ToString() : null;
                AvatarPict = avatarRoot.TryGetValue("pict", out o) && o != null ? o.ToString() : null;
            }
        }

        // An absent, null or unparsable role defaults to member.
        if (!dictRoot.TryGetValue("role", out o) || o == null || !Role.TryParse<TeamRole>(o.ToString(), out Role)) Role = TeamRole.member;
        
        return true;
    }
}

[System.Serializable]
public class TeamBasicData
{

    public string Id;
    public string Name;
    public string BadgeId;

    /// <summary>
    /// Reads 'id', whereas TeamBasicDefinition reads '_id'; only an empty id makes the parse fail.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return false;
        object o;
        Id = dictRoot.TryGetValue("id", out o) && o != null ? o.ToString() : null;
        if (string.IsNullOrEmpty(Id)) return false;
        Name = dictRoot.TryGetValue("name", out o) && o != null ? o.ToString() : null;
        BadgeId = dictRoot.TryGetValue("badgeId", out o) && o != null ? o.ToString() : null;
        return true;
    }

    /// <summary>
    /// Same rules as FromJsonDict, applied to GSData.
    /// </summary>
    public bool FromGSData(GSData data)
    {
        if (data == null) return false;
        Id = data.GetString("id");
        if (string.IsNullOrEmpty(Id)) return false;
        Name = data.GetString("name");
        BadgeId = data.GetString("badgeId");
        return true;
    }
}


public class TeamSemiExtendedData
{

    public TeamBasicDefinition Definition;
    public int NumMembers;

    /// <summary>
    /// Expects a 'def' object with the team definition and a 'tObj' object holding a 'memberIds'
    /// list, whose length becomes NumMembers. Any missing or mistyped part fails the whole parse.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return false;
        object o;
        Dictionary<string, object> dictDef = dictRoot.TryGetValue("def", out o) ? o as Dictionary<string, object> : null;
        if (dictDef == null) return false;
        Definition = new TeamBasicDefinition();
        if (!Definition.FromJsonDict(dictDef)) return false;

        Dictionary<string, object> dictData = dictRoot.TryGetValue("tObj", out o) ? o as Dictionary<string, object> : null;
        if (dictData == null) return false;
        List<object> members;
        if (!dictData.TryGetValue("memberIds", out o) || (members = o as List<object>) == null) return false;
        NumMembers = members.Count;

        return true;
    }
}


public class TeamExtendedData
{
    public TeamExtendedDefinition Definition;

    public bool IsOwner;
    public bool IsCoOwner;
    public bool IsMember;

    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return false;
        object o;

        // The payload is wrapped in a 'res' object, which holds the 'def' definition.
        dictRoot = dictRoot.TryGetValue("res", out o) ? o as Dictionary<string, object> : null;
        if (dictRoot == null) return false;

        Definition = new TeamExtendedDefinition();
        if (!Definition.FromJsonDict(dictRoot.TryGetValue("def", out o) ? o as Dictionary<string, object> : null)) return false;
        
        // setup role
        string curUserId = GameSparks.Core.GS.GSPlatform != null ? GameSparks.Core.GS.GSPlatform.UserId : null;
        // Ownership is decided by matching ownerId. Only a non-owner scans Members, taking the
        // first entry with the user's id, and that member is a co-owner when its role is cocoach.
        // A missing GameSparks platform gives a null user id, which matches no non-empty id.
        if (!(IsOwner = (curUserId == Definition.OwnerId)))
        {
            IsMember = false;
            IsCoOwner = false;
            int l = Definition.Members.Count;
            for (int i = 0; i < l; i++)
            {
                if (Definition.Members[i].Id == curUserId)
                {
                    IsMember = true;
                    IsCoOwner = Definition.Members[i].Role == TeamRole.cocoach;
                    break;
                }
            }
        }
        // Owners and co-owners always count as members.
        if(IsOwner || IsCoOwner) IsMember = true;
        return true;
    }

}


public class TeamSearchQueryData
{
    public string Filter;
    public string Query;
    public string Sort;

    /// <summary>
    /// Page numbering starts at 1.
    /// </summary>
    public int PageNumber = 1;

    public TeamSearchQueryData Copy()
    {
        var query = new TeamSearchQueryData();
        query.Filter = Filter;
        query.Query = Query;
        query.Sort = Sort;
        query.PageNumber = PageNumber;
        return query;
    }

    /// <summary>
    /// A null previous query counts as changed, as does any difference in filter, page, query text
    /// or sort.
    /// </summary>
    public bool CheckIfDirty(TeamSearchQueryData previous)
    {
        if (previous == null) return true;
        if (previous.Filter != Filter) return true;
        if (previous.PageNumber != PageNumber) return true;
        if (previous.Query != Query) return true;
        if (previous.Sort != Sort) return true;
        return false;
    }
}



public class TeamBasicDefinition
{
    public string Id;
    public string Name;
    public string Description;
    public string BadgeId;
    public string Country;
    public TeamAccessType AccessType;
    public int VSRMinLevel;
    public int Rank;

    /// <summary>
    /// Requires a non-empty '_id'; all other fields are optional. Only a 'type' of 'private', with
    /// case and surrounding whitespace ignored, gives Restricted; any other or missing type gives
    /// Public.
    /// </summary>
    public virtual bool FromJsonDict(Dictionary<string, object> dictRoot)
    {

        if (dictRoot == null) return false;
        object o;
        Id = dictRoot.TryGetValue("_id", out o) && o != null ? o.ToString() : null;
        if (string.IsNullOrEmpty(Id)) return false;
        Name = dictRoot.TryGetValue("name", out o) && o != null ? o.ToString() : null;
        Description = dictRoot.TryGetValue("desc", out o) && o != null ? o.ToString() : null;
        BadgeId = dictRoot.TryGetValue("badgeId", out o) && o != null ? o.ToString() : null;
        Country = dictRoot.TryGetValue("country", out o) && o != null ? o.ToString() : null;
        if (Country != null && Country.Length < 2) Country = null;
        string typeStr = dictRoot.TryGetValue("type", out o) && o != null ? o.ToString().ToLower().Trim() : null;
        if (typeStr == "private") AccessType = TeamAccessType.Restricted;
        else AccessType = TeamAccessType.Public;
        
        // Clamps the minimum level to 0..maxVsrLevel. With the default maximum of 14, a value of
        // 20 becomes 14, while a negative, missing or unparsable value becomes 0.
        if (!dictRoot.TryGetValue("vsrLevel", out o) || o == null || !int.TryParse(o.ToString(),out VSRMinLevel) || VSRMinLevel < 0) VSRMinLevel = 0;
        else if (VSRMinLevel > Game.ServerSettings.maxVsrLevel) VSRMinLevel = Game.ServerSettings.maxVsrLevel;

        // A missing or unparsable rank becomes 0.
        if (!dictRoot.TryGetValue("rank", out o) || o == null || !int.TryParse(o.ToString(),out Rank)) Rank = 0;

        return true;
    }
}


public class TeamExtendedDefinition : TeamBasicDefinition
{
    public string Password;
    public string OwnerId;
    public List<string> BannedIds = new List<string>();
    public List<TeamMember> Members = new List<TeamMember>();

    /// <summary>
    /// Requires the base fields, a non-empty ownerId and a non-empty members list. Members that are
    /// null or fail their own parse are skipped, so Members can still end up empty.
    /// </summary>
    public override bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return false;
        if(!base.FromJsonDict(dictRoot))return false;
        object o;
        OwnerId = dictRoot.TryGetValue("ownerId", out o) && o != null ? o.ToString() : null;
        if (string.IsNullOrEmpty(OwnerId)) return false;

        List<object> dictMembers;
        int l;
        if (!dictRoot.TryGetValue("members", out o) || (dictMembers = o as List<object>) == null || (l = dictMembers.Count) == 0) return false;
        // Cleared before refilling so that parsing again into the same object does not duplicate
        // members; BannedIds is handled the same way below.
        Members.Clear();
        {
            TeamMember member;
            for (int i = 0; i < l; i++)
            {
                if ((o = dictMembers[i]) == null) continue;
                member = new TeamMember();
                if (!member.FromJsonDict(o as Dictionary<string, object>)) continue;
                Members.Add(member);
            }
        }

        Password = dictRoot.TryGetValue("password", out o) && o != null ? o.ToString() : null;
        // Passwords shorter than three characters are treated as none.
        if (Password != null && Password.Length < 3) Password = null;

        BannedIds.Clear();
        // A missing 'banned' list leaves BannedIds empty, and null or empty ids are skipped.
        List<object> dictBanned = dictRoot.TryGetValue("banned", out o) ? o as List<object> : null;
        {
            int count = dictBanned != null ? dictBanned.Count : 0;
            string strTmp;
            for (int i = 0; i < count; i++)
            {
                if ((o = dictBanned[i]) == null || (strTmp = o.ToString()).Length == 0)continue;
                BannedIds.Add(strTmp);
            }
        }

        return true;
    }
}

public struct VSRProgress
{
    public int level;
    public long points;
    public int rank;

    /// <summary>
    /// Fraction of the way from the previous level's threshold to this level's threshold, with
    /// level 1 starting from 0. Example: with thresholds {1:100, 2:250}, level 2 with 175 points
    /// gives (175-100)/(250-100) = 0.5. The value is 0 when the level has no threshold.
    /// </summary>
    public float LevelPercentage
    {
        get
        {
            float percent = 0;
            if (Game.ServerSettings.vsrLevels != null && Game.ServerSettings.vsrLevels.ContainsKey(level))
            {
                float originValue = level > 1 ? Game.ServerSettings.vsrLevels[level - 1] : 0;
                float targetValue = Game.ServerSettings.vsrLevels[level];
                percent = (points - originValue) / (targetValue - originValue);
            }
            return percent;
        }
    }

    /// <summary>
    /// The threshold stored for the current level, which is the points total that completes it; 0
    /// when the level is unknown.
    /// </summary>
    public long PointsForNextLevel
    {
        get
        {
            long val = 0;
            if (Game.ServerSettings.vsrLevels != null && Game.ServerSettings.vsrLevels.ContainsKey(level))
            {
                val = Game.ServerSettings.vsrLevels[level];
            }
            return val;
        }
    }

    /// <summary>
    /// True when the current level has a threshold and the next level has none.
    /// </summary>
    public bool TopLevelReached
    {
        get
        {
            return Game.ServerSettings.vsrLevels != null ? (Game.ServerSettings.vsrLevels.ContainsKey(level) && 
                                                            !Game.ServerSettings.vsrLevels.ContainsKey(level + 1)) : false;
        }
    }

    /// <summary>
    /// Example: level 2 at 0.5 progress gives 2.5.
    /// </summary>
    public float FloatLevel
    {
        get
        {
            return level + LevelPercentage;
        }
    }

    /// <summary>
    /// All three values are reset first, so a null payload or a missing key yields 0.
    /// </summary>
    public void FromGSData(GSData gsData)
    {
        level = 0;
        points = 0;
        rank = 0;
        if (gsData == null) return;
        if (gsData.ContainsKey("level")) level = gsData.GetInt("level") ?? 0;
        if (gsData.ContainsKey("points")) points = gsData.GetLong("points") ?? 0;
        if (gsData.ContainsKey("rank")) rank = gsData.GetInt("rank") ?? 0;
    }

    /// <summary>
    /// Values are parsed from their string form, and a missing, null or unparsable value becomes 0.
    /// </summary>
    public void FromJsonDict(Dictionary<string, object> dictRoot)
    {
        level = 0;
        points = 0;
        rank = 0;
        if (dictRoot == null) return;
        object o;
        if (!dictRoot.TryGetValue("level", out o) || o == null || !int.TryParse(o.ToString(), out level)) level = 0;
        if (!dictRoot.TryGetValue("points", out o) || o == null || !long.TryParse(o.ToString(), out points)) points = 0;
        if (!dictRoot.TryGetValue("rank", out o) || o == null || !int.TryParse(o.ToString(), out rank)) rank = 0;
    }

    public override string ToString()
    {
        StringBuilder buf = new StringBuilder();
        // The percentage is LevelPercentage times 100, and the degree sign follows the rank.
        buf.AppendFormat("[ Level {0}: {1} pts, ({2} %), {3}° ]",level,points,(LevelPercentage)*100,rank);
        return buf.ToString();
    }
}

[System.Serializable]
public class DataVSRInfos
{
    public VSRProgress current;
    public VSRProgress max;

    /// <summary>
    /// Absent keys leave current or max unchanged.
    /// </summary>
    public void FromGSData(GSData gsData)
    {
        if (gsData.ContainsKey("current")) current.FromGSData(gsData.GetGSData("current"));
        if (gsData.ContainsKey("max")) max.FromGSData(gsData.GetGSData("max"));
    }

    /// <summary>
    /// A present key whose value is not a dictionary is passed as null, which resets that progress
    /// to zeros.
    /// </summary>
    public void FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot.ContainsKey("current")) current.FromJsonDict(dictRoot["current"] as Dictionary<string, object>);
        if (dictRoot.ContainsKey("max")) max.FromJsonDict(dictRoot["max"] as Dictionary<string, object>);
    }

    public override string ToString()
    {
        StringBuilder buf = new StringBuilder();

        buf.AppendFormat("[ Current: {0} ]",current.ToString())
            .AppendFormat("[ Max: {0} ]",max.ToString());
        
        return buf.ToString();
    }
}
