/*
 * Defines the action type strings and the static helpers that classify, localize and rewrite them.
 * Every helper compares with C# string equality, so matching is exact and case-sensitive, and an
 * unknown type falls through to the default branch. The public static SHOULD_SHOW_VALIDATION flag
 * gates most of the rewriting: while it is false, three of the four converters return their input
 * unchanged, and IsUpdate and IsValidation return false. Apart from that flag nothing here holds
 * state, so calls can come in any order.
 */
using System;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Definitions of action types received from the server
/// </summary>
public sealed class ActionTypes
{
    /// <summary>
    /// Changing a constant's value changes which strings every helper below matches.
    /// </summary>
    public const string HEADING_CHANGED = "HeadingChange";
    public const string HEADING_VALIDATED = "HeadingValidated";
    public const string SAIL_CHANGED = "SailChanged";
    public const string SAIL_VALIDATED = "SailValidated";
    public const string AUTO_SAILS_ACTIVATED = "SailAutoActivated";
    public const string AUTO_SAILS_DEACTIVATED = "SailAutoDeactivated";
    public const string PROG_UPDATED = "ProgUpdated";
    public const string PROG_VALIDATED = "ProgValidated";
    public const string REGUL_ON = "RegulOn";
    public const string REGUL_OFF = "RegulOff";
    public const string REGUL_VALIDATED = "RegulValidated";
    public const string WAYPOINTS_UPDATED = "WaypointsUpdated";
    public const string WAYPOINTS_VALIDATED = "WaypointsValidated";
    public const string WARN_WAYPOINTS_UNAVAILABLE_BECAUSE_OF_REGUL = "WarnWaypointsUnavailableBecauseOfRegul";
    public const string WARN_WAYPOINTS_CANCELED_PROG = "WarnWaypointsCanceledProg";
    public const string WARN_PROG_CANCELED_WAYPOINTS = "WarnProgCanceledWaypoints";
    public const string WARN_REGUL_CANCELED_WAYPOINTS = "WarnRegulCanceledWaypoints";
    public const string BOATS_HIDDEN = "BoatsHidden";
    public const string BOATS_SHOWN = "BoatsShown";
    public const string FRIEND_ADDED = "FriendAdded";
    public const string FRIEND_REMOVED = "FriendRemoved";
    /// <summary>
    /// These two problem types use their own naming scheme, and they are the only types that
    /// GetLocalizedMessage and GetActionMessageType treat specially.
    /// </summary>
    public const string WARN_AGROUND = "raceInfoProblemAground";
    public const string WARN_BAD_SAIL = "raceInfoProblemBadSail";
    public const string RECORD_START = "RecordAttemptStarted";
    public const string CHAT_MESSAGE = "ChatMessage";
    public const string INFO_RANKING_PROGRESS = "RankingProgress";

    private ActionTypes() { }

    /// <summary>
    /// Check if an action type is a sail action
    /// </summary>
    /// <param name="actionType">the action type to check</param>
    public static bool IsSailAction(string actionType)
    {
        // Covers the manual change, its validation, and the automatic sail switch turning on and
        // off.
        return actionType == ActionTypes.SAIL_CHANGED
        || actionType == ActionTypes.SAIL_VALIDATED
        || actionType == ActionTypes.AUTO_SAILS_ACTIVATED
        || actionType == ActionTypes.AUTO_SAILS_DEACTIVATED;
    }

    /// <summary>
    /// Check if an action type is a heading action
    /// </summary>
    /// <param name="actionType">the action type to check</param>
    public static bool IsHeadingAction(string actionType)
    {
        // Regulation on, off and validated also count as heading actions, so grouping by heading
        // includes regulation changes.
        return actionType == ActionTypes.HEADING_CHANGED
        || actionType == ActionTypes.HEADING_VALIDATED
        || actionType == ActionTypes.REGUL_OFF
        || actionType == ActionTypes.REGUL_ON
        || actionType == ActionTypes.REGUL_VALIDATED;
    }

    /// <summary>
    /// Check if an action type is a waypoints action
    /// </summary>
    /// <param name="actionType">the action type to check</param>
    public static bool IsWaypointAction(string actionType)
    {
        return actionType == ActionTypes.WAYPOINTS_UPDATED || actionType == ActionTypes.WAYPOINTS_VALIDATED;
    }

    /// <summary>
    /// Check if an action type is a programmation action
    /// </summary>
    /// <param name="actionType">the action type to check</param>
    public static bool IsProgAction(string actionType)
    {
        return actionType == ActionTypes.PROG_UPDATED || actionType == ActionTypes.PROG_VALIDATED;
    }

    /// <summary>
    /// Get the localized text for a ActionType
    /// </summary>
    /// <param name="actionType">ActionType</param>
    /// <returns>Localized text</returns>
    public static string GetLocalizedMessage(string actionType)
    {

        // For WARN_AGROUND the tag becomes vro.app.information.raceInfoProblemAground, and for
        // HEADING_CHANGED it becomes vr.game.userActions.HeadingChange.
        string actionTag;
        if (actionType == WARN_AGROUND || actionType == WARN_BAD_SAIL)
        {
            actionTag = string.Format("vro.app.information.{0}", actionType);
        }
        else
        {
            actionTag = string.Format("vr.game.userActions.{0}", actionType);
        }

        string localization;
        // The Game instance may be absent. The assignment inside the condition runs only when a
        // localizer exists, and an empty result is treated as missing.
        var game = Game.Instance;
        var l = game != null ? game.Localizator : null;
        if (l == null || string.IsNullOrEmpty(localization = l.GetLoc(actionTag, string.Empty)))
        {
            // On any miss the raw tag is returned, so the caller still gets a non-empty key rather
            // than an empty string.
            Debug.LogErrorFormat("Could not find localization for tag {0}".ColorTo("ff4000ff"), actionTag);
            return actionTag;
        }

        return localization;
    }

    /// <summary>
    /// Get the corresponding message type for an ActionType
    /// </summary>
    /// <param name="actionType">the action type</param>
    /// <returns>The ActionMessage.Type corresponding to the ActionType</returns>
    public static ActionMessage.Type GetActionMessageType(string actionType)
    {
        // Only the two problem types map to Warning. The waypoint, prog and regulation conflict
        // warnings are Regular here, while IsWarning covers those.
        return
            actionType == WARN_AGROUND || actionType == WARN_BAD_SAIL ? ActionMessage.Type.Warning : ActionMessage.Type.Regular;
    }

    /// <summary>
    /// This flag is public and can be changed at runtime. It is read on every call by every helper
    /// below except ConvertToValidatedWaypointsFilter and IsWarning.
    /// </summary>
    public static bool SHOULD_SHOW_VALIDATION = false;

    /// <summary>
    /// Convert an actionType to its validated version
    /// </summary>
    /// <param name="actionType">an actionType</param>
    /// <returns>The validated version of an actionType</returns>
    public static string ConvertToValidated(string actionType)
    {
        // With the flag off, the input comes back untouched, for example SailChanged stays
        // SailChanged.
        if (!SHOULD_SHOW_VALIDATION)
        {
            return actionType;
        }

        if (actionType == ActionTypes.HEADING_CHANGED)
        {
            return ActionTypes.HEADING_VALIDATED;
        }
        if (actionType == ActionTypes.SAIL_CHANGED)
        {
            return ActionTypes.SAIL_VALIDATED;
        }
        if (actionType == ActionTypes.PROG_UPDATED)
        {
            return ActionTypes.PROG_VALIDATED;
        }
        // Both regulation directions collapse into the single RegulValidated type.
        if (actionType == ActionTypes.REGUL_OFF || actionType == ActionTypes.REGUL_ON)
        {
            return ActionTypes.REGUL_VALIDATED;
        }
        if (actionType == ActionTypes.WAYPOINTS_UPDATED)
        {
            return ActionTypes.WAYPOINTS_VALIDATED;
        }
        return actionType;
    }

    /// <summary>
    /// Same mapping but limited to heading, sail and regulation. Prog and waypoint updates pass
    /// through, so ProgUpdated comes back as ProgUpdated even with the flag on.
    /// </summary>
    public static string ConvertToValidatedRegularFilter(string actionType)
    {
        if (!SHOULD_SHOW_VALIDATION)
        {
            return actionType;
        }

        if (actionType == ActionTypes.HEADING_CHANGED)
        {
            return ActionTypes.HEADING_VALIDATED;
        }
        if (actionType == ActionTypes.SAIL_CHANGED)
        {
            return ActionTypes.SAIL_VALIDATED;
        }
        if (actionType == ActionTypes.REGUL_OFF || actionType == ActionTypes.REGUL_ON)
        {
            return ActionTypes.REGUL_VALIDATED;
        }
        return actionType;
    }

    /// <summary>
    /// Only ProgUpdated is rewritten, to ProgValidated, and only while the flag is on.
    /// </summary>
    public static string ConvertToValidatedProgFilter(string actionType)
    {
        if (!SHOULD_SHOW_VALIDATION)
        {
            return actionType;
        }

        if (actionType == ActionTypes.PROG_UPDATED)
        {
            return ActionTypes.PROG_VALIDATED;
        }
        return actionType;
    }

    /// <summary>
    /// Unlike the other converters this one does not read SHOULD_SHOW_VALIDATION, so
    /// WaypointsUpdated becomes WaypointsValidated whatever the flag is.
    /// </summary>
    public static string ConvertToValidatedWaypointsFilter(string actionType)
    {
        if (actionType == ActionTypes.WAYPOINTS_UPDATED)
        {
            return ActionTypes.WAYPOINTS_VALIDATED;
        }
        return actionType;
    }

    /// <summary>
    /// Returns true for exactly the inputs ConvertToValidated would rewrite, and only while the
    /// flag is on.
    /// </summary>
    public static bool IsUpdate(string actionType)
    {
        if (!SHOULD_SHOW_VALIDATION)
        {
            return false;
        }

        if (actionType == ActionTypes.HEADING_CHANGED)
        {
            return true;
        }
        if (actionType == ActionTypes.SAIL_CHANGED)
        {
            return true;
        }
        if (actionType == ActionTypes.PROG_UPDATED)
        {
            return true;
        }
        if (actionType == ActionTypes.REGUL_OFF || actionType == ActionTypes.REGUL_ON)
        {
            return true;
        }
        if (actionType == ActionTypes.WAYPOINTS_UPDATED)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirrors IsUpdate on the validated side: true for the five validated types, and false for all
    /// of them while the flag is off.
    /// </summary>
    public static bool IsValidation(string actionType)
    {
        if (!SHOULD_SHOW_VALIDATION)
        {
            return false;
        }

        if (actionType == ActionTypes.HEADING_VALIDATED)
        {
            return true;
        }
        if (actionType == ActionTypes.SAIL_VALIDATED)
        {
            return true;
        }
        if (actionType == ActionTypes.PROG_VALIDATED)
        {
            return true;
        }
        if (actionType == ActionTypes.REGUL_VALIDATED)
        {
            return true;
        }
        if (actionType == ActionTypes.WAYPOINTS_VALIDATED)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does not read the flag. Only the four waypoint, prog and regulation conflict warnings return
    /// true; aground and bad sail return false.
    /// </summary>
    public static bool IsWarning(string actionType)
    {
        if (actionType == ActionTypes.WARN_PROG_CANCELED_WAYPOINTS)
        {
            return true;
        }
        if (actionType == ActionTypes.WARN_REGUL_CANCELED_WAYPOINTS)
        {
            return true;
        }
        if (actionType == ActionTypes.WARN_WAYPOINTS_CANCELED_PROG)
        {
            return true;
        }
        if (actionType == ActionTypes.WARN_WAYPOINTS_UNAVAILABLE_BECAUSE_OF_REGUL)
        {
            return true;
        }
        return false;
    }

} // ActionTypes
