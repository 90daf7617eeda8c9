using System;
using System.Collections.Generic;

/// <summary>
/// Callbacks waiting for a legacy winds loader, by "lat_lon"
/// </summary>
public class WindsDataCallback
{
    public Dictionary<string, Action<WindData, float, float>> Funcs;
}
