/*
 * Holds the shared key string for stored wind end timestamps, as a static field, not a const.
 */
using UnityEngine;

public struct WindPlayerPrefKeys
{
    public static string EndTimestampsKey = "WindEndTimestamps";
}
