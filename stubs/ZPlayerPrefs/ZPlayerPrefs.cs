// Stand-in for ZPlayerPrefs (an encrypting wrapper of PlayerPrefs, not part of this source): hands
// the values on to PlayerPrefs, unencrypted.
using UnityEngine;

public static class ZPlayerPrefs
{
    public static int GetInt(string key) { return PlayerPrefs.GetInt(key); }
    public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    public static void Save() { PlayerPrefs.Save(); }
}
