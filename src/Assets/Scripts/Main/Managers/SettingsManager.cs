/*
 * Checks interface language codes against a runtime list of approved codes and falls back to
 * English when a code is not approved. isApproved upper-cases its input before the lookup, and
 * setApproved returns an approved input as given.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Custom type for SettingsManager. Allows easier centralized settings value modification and access.
/// </summary>

public class Languages
{
    public enum ListApproved
    {
        EN,
        FR,
        ES
    }

    public const string PlayerPrefKey = "InterfaceLanguage";
    public const string English = "EN";
    public const string French = "FR";
    public const string Espanol = "ES";
    public const string Portugues = "PT";
    public const string Polski = "PL";

    private Languages() { }

    /// <summary>
    /// For example "fr" passes and comes back as "fr", not "FR", while "PT" returns "EN" because
    /// Portugues is not in the list.
    /// </summary>
    public static string setApproved(string value)
    {
        if (!isApproved(value))
        {
            return Default;
        }
        return value;
    }

    public static bool isApproved(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }
        if (!dynamicListApproved.Contains(value.ToUpper()))
        {
            return false;
        }
        return true;
    }

    public static string Default
    {
        get { return English; }
    }

    public static string System
    {
        get { return Localizator.GetSystemLanguage(); }
    }


    /// <summary>
    /// The list is public and mutable, so adding Portugues here makes isApproved accept it with no
    /// other change. Entries must be upper case to match the upper-cased lookup.
    /// </summary>
    public static List<string> dynamicListApproved = new List<string> { Languages.English, Languages.French, Languages.Espanol };

} // Languages
