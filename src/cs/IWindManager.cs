using System;
using UnityEngine;

/// <summary>
/// A winds manager (WindsManagerInterpolated, or the legacy WindsManager): the wind at a place and time from the forecast
/// </summary>
public interface IWindManager
{
    string name { get; set; }
    GameObject gameObject { get; }

    bool IsStarted { get; set; }
    bool AreReferencesLoaded { get; }
    long CurrentTimeStampS { get; }
    // Hours between the forecast's start and now
    float StartDeltaHours { get; }
    WindsDisplay WindsDisplay { get; }
    WindStreamDisplay WindStreamDisplay { get; }

    void RefreshTime();
    void Reset(Action callback = null, bool fullClear = false);
    void Clear();

    /// <summary>
    /// Wind at a place, deltaHours after the forecast's start; null while loading (callback called once loaded)
    /// </summary>
    WindData? GetWindData(float latitude, float longitude, float deltaHours = 0f, Action<WindData, float, float> callback = null, float timeHoursOffset = 0f);
    WindData GetWindDataNoNull(float latitude, float longitude, float deltaHours, Action<WindData, float, float> callback = null, float timeHoursOffset = 0f);
    // Whole grid [latitude + 90, longitude]
    WindData?[,] GetRawWindData(float deltaHours, float timeHoursOffset, Action<WindData, float, float> callback);
}
