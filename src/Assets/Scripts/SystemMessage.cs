/*
 * Parses a server "system" chat object into typed fields and builds the localized text shown for
 * it. FromJsonDict fills this instance in place and returns it, or returns null when a required
 * field is missing, so callers should keep only the returned reference. The text properties then
 * compare those fields with the GameSparks user id of the local player.
 */
using UnityEngine;
using System.Collections.Generic;

using Services.GameSparks;

/// <summary>
/// Server info about a system message received by the local player
/// </summary>
public class SystemMessage
{
    /// <summary>
    /// False when the platform or its user id is unavailable; otherwise true only when the local
    /// user id equals EmmitterId.
    /// </summary>
    public bool IsLocalUserEmmitter
    {
        get
        {
            string myId;
            if (GameSparks.Core.GS.GSPlatform == null || string.IsNullOrEmpty((myId = GameSparks.Core.GS.GSPlatform.UserId)))
                return false;

            return myId == EmmitterId;
        }
    }

    /// <summary>
    /// An invite also needs a positive race id and leg number, which FromJsonDict sets only for
    /// SocialMsgInvitedToRace.
    /// </summary>
    public bool IsInvite { get { return MessageType == SystemMessageType.SocialMsgInvitedToRace && RaceId > 0 && LegNum > 0; } }

    public string Message
    {
        get
        {
            var format = _GetFormat();
            if (format == null)
                return null;

            // LegName is non-null only for race invites, which get it as the second format
            // argument; other types pass only the recipient name.
            return LegName == null
                ? string.Format(format, RecipientName)
                : string.Format(format, RecipientName, LegName);
        }
    }

    /// <summary>
    /// How to cast a system message json dict
    /// </summary>
    public SystemMessage FromJsonDict(Dictionary<string, object> dictRoot)
    {
        // Every type requires a "msg" that parses to a SystemMessageType, plus non-empty
        // followerId, followerName, followeeId and followeeName. A null return can leave fields
        // read before the failure already assigned.
        if (dictRoot == null)
            return null;

        // Message type
        object valueObj;
        var typeStr = dictRoot.TryGetValue("msg", out valueObj) && valueObj != null ? valueObj.ToString() : null;
        if (string.IsNullOrEmpty(typeStr))
            return null;
        if (!EnumExtensions.TryParse(MessageType, typeStr, out MessageType))
            return null;

        // Emmitter
        EmmitterId = dictRoot.TryGetValue("followerId", out valueObj) && valueObj != null ? valueObj.ToString() : null;
        if (string.IsNullOrEmpty(EmmitterId))
            return null;
        EmmitterName = dictRoot.TryGetValue("followerName", out valueObj) && valueObj != null ? valueObj.ToString() : null;
        if (string.IsNullOrEmpty(EmmitterName))
            return null;

        // Recipient
        RecipientId = dictRoot.TryGetValue("followeeId", out valueObj) && valueObj != null ? valueObj.ToString() : null;
        if (string.IsNullOrEmpty(RecipientId))
            return null;
        RecipientName = dictRoot.TryGetValue("followeeName", out valueObj) && valueObj != null ? valueObj.ToString() : null;
        if (string.IsNullOrEmpty(RecipientName))
            return null;

        // If not race invite, no further processing
        if (MessageType != SystemMessageType.SocialMsgInvitedToRace)
        {
            // Non-invite types reset the race fields, so IsInvite is false for them.
            RaceId = 0;
            LegNum = 0;
            LegName = null;
            return this;
        }

        // Race ID & leg num
        if (!dictRoot.TryGetValue("raceId", out valueObj) || valueObj == null || !int.TryParse(valueObj.ToString(), out RaceId))
            return null;
        // Invites also require an integer "raceId", parsed just above, and a non-empty "legName";
        // legNum alone is optional.
        LegName = dictRoot.TryGetValue("legName", out valueObj) && valueObj != null ? valueObj.ToString() : null;
        if (string.IsNullOrEmpty(LegName))
            return null;
        if (!dictRoot.TryGetValue("legNum", out valueObj) || valueObj == null || !int.TryParse(valueObj.ToString(), out LegNum))
        {
            LegNum = 1; // No leg num required (assume 1 if none specified)
        }
        return this;
    }

    public SystemMessageType MessageType;
    public string EmmitterId;
    public string EmmitterName;
    public string RecipientId;
    public string RecipientName;
    public int RaceId;
    public int LegNum;
    public string LegName;

    private string _GetFormat()
    {
        if (Game.Instance == null || Game.Instance.Localizator == null) // Shouldn't happen
            return null;

        string userId;
        if (GameSparks.Core.GS.GSPlatform == null || string.IsNullOrEmpty((userId = GameSparks.Core.GS.GSPlatform.UserId)))
        {
            return null;
        }

        // The key is "vro.app.information." plus the type name, with "Me" appended when the local
        // user is the recipient, e.g. "vro.app.information.SocialMsgInvitedToRaceMe". The null
        // second argument formats as an empty string.
        return userId == RecipientId
            ? Game.Instance.Localizator.GetLoc(string.Format("vro.app.information.{0}{1}", MessageType.ToString(), "Me"))
            : Game.Instance.Localizator.GetLoc(string.Format("vro.app.information.{0}{1}", MessageType.ToString(), null));
    }
}
