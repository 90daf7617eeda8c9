/*
 * Holds three weather readings (precipitation intensity, temperature and cloud cover), each a
 * timestamp plus a float, and classifies them against a set of adjustable thresholds. FromJsonDict
 * fills each reading from a nested dictionary whose "time" and "value" entries are parsed from
 * their string forms. The boolean properties and CurrentRainType then compare the parsed values
 * with the Thresolds instance, so changing that instance changes every classification without
 * re-reading data. FromDefault zeroes the readings but keeps the thresholds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DataWeather
{

    public DataWeather.WeatherValue precipIntensity = default(DataWeather.WeatherValue);
    public DataWeather.WeatherValue temperature = default(DataWeather.WeatherValue);
    public DataWeather.WeatherValue cloudCover = default(DataWeather.WeatherValue);
    public DataWeather.Thresolds thresolds = new DataWeather.Thresolds();

    public bool IsCloudy
    {
        get
        {
            return this.cloudCover.value > this.thresolds.cloudy;
        }
    }

    /// <summary>
    /// Light rain does not count here: the value must exceed moderateRainMin (0.098 by default), so
    /// 0.05 gives false even though CurrentRainType reports LIGHT.
    /// </summary>
    public bool IsRainy
    {
        get
        {
            return this.precipIntensity.value > this.thresolds.moderateRainMin;
        }
    }

    /// <summary>
    /// Only temperature is compared, and it must be strictly below the snowy threshold (-1 by
    /// default); precipitation is not consulted.
    /// </summary>
    public bool IsSnowy
    {
        get
        {
            return this.temperature.value < this.thresolds.snowy;
        }
    }

    public DataWeather.RainType CurrentRainType
    {
        get
        {
            // Each band includes its lower bound: with the defaults, 0.098 is MODERATE and 0.3 is
            // HEAVY, and any value below 0.002, including a negative one, is NONE.
            float value = this.precipIntensity.value;
            if (value < this.thresolds.lightRainMin)
            {
                return DataWeather.RainType.NONE;
            }
            if (value < this.thresolds.moderateRainMin)
            {
                return DataWeather.RainType.LIGHT;
            }
            if (value < this.thresolds.heavyRainMin)
            {
                return DataWeather.RainType.MODERATE;
            }
            if (value < this.thresolds.violentRainMin)
            {
                return DataWeather.RainType.HEAVY;
            }
            return DataWeather.RainType.VIOLENT;
        }
    }

    public float RainIntensityPercentage
    {
        get
        {
            // Scaled so that twice the heavy-rain minimum maps to 1: with the defaults, 0.15 / 0.6
            // = 0.25, and 1.0 clamps to 1.
            float b = Mathf.Clamp(this.precipIntensity.value / (this.thresolds.heavyRainMin * 2f), 0f, 1f);
            // A floor of 0.05 applies, so even zero precipitation yields 0.05 rather than 0.
            return Mathf.Max(b, 0.05f);
        }
    }

    public void FromDefault()
    {
        this.precipIntensity = default(DataWeather.WeatherValue);
        this.temperature = default(DataWeather.WeatherValue);
        this.cloudCover = default(DataWeather.WeatherValue);
    }

    /// <summary>
    /// A missing key leaves the earlier reading in place, and the bool returned by
    /// WeatherValue.FromJsonDict is not checked.
    /// </summary>
    public void FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot.ContainsKey("precipIntensity"))
        {
            this.precipIntensity.FromJsonDict(dictRoot["precipIntensity"] as Dictionary<string, object>);
        }
        if (dictRoot.ContainsKey("temperature"))
        {
            this.temperature.FromJsonDict(dictRoot["temperature"] as Dictionary<string, object>);
        }
        if (dictRoot.ContainsKey("cloudCover"))
        {
            this.cloudCover.FromJsonDict(dictRoot["cloudCover"] as Dictionary<string, object>);
        }
    }

    public override string ToString()
    {
        string text = " ";
        text += " Precipitation intensity: " + this.precipIntensity.value + "\n";
        text += " Temperature in C°: " + this.temperature.value + "\n";
        text += " Cloud cover: " + this.cloudCover.value + "\n";
        return text;
    }

    [Serializable]
    public struct WeatherValue
    {
        public long timeMS;
        public float value;

        public bool FromJsonDict(Dictionary<string, object> dictRoot)
        {
            object val;
            // The order of the short-circuit matters: if "time" is absent or unparsable, "value"
            // is never read and keeps its previous number, and a failed long.TryParse also sets
            // timeMS to 0.
            return ((dictRoot.TryGetValue("time", out val) && ((val != null) && long.TryParse(val.ToString(), out this.timeMS))) && (dictRoot.TryGetValue("value", out val) && ((val != null) && float.TryParse(val.ToString(), out this.value))));
        }
    }

    [Serializable]
    public class Thresolds
    {
        public float cloudy = 0.4f;
        public float heavyRainMin = 0.3f;
        public float lightRainMin = 0.002f;
        public float moderateRainMin = 0.098f;
        public float snowy = -1f;
        public float violentRainMin = 2f;
    }

    public enum RainType
    {
        NONE,
        LIGHT,
        MODERATE,
        HEAVY,
        VIOLENT
    }
}
