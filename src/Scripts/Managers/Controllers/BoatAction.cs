using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// One boat action (heading, sail, waypoints, programs, stealth) as the controls hold it and the server receives it
/// </summary>
public class BoatAction
{
    /// <summary>
    /// One entry of a waypoints or programs action
    /// </summary>
    public struct Value
    {
        public float lat;
        public float lon;
        public int idx;
        public bool? autoTwa;
        public float heading;
        public long ts;     // ms

        // Timestamp in seconds
        public long Timestamp
        {
            get { return ts / 1000; }
            set { ts = value * 1000; }
        }

        // x : longitude, y : latitude
        public Vector2 ToCoords()
        {
            return new Vector2(lon, lat);
        }
    }

    public BoatActionType type;
    public float value = float.NaN;
    public Value[] values;
    public bool? autoTwa;
    public int qty;
    public long ts;         // ms
    public bool IsDirty;

    public long TimestampS
    {
        get { return ts / 1000; }
    }

    public BoatAction(BoatActionType _type)
    {
        type = _type;
    }

    public BoatAction(BoatActionType _type, Value[] _values) : this(_type)
    {
        values = _values;
    }

    // Sail
    public BoatAction(BoatActionType _type, float _value, int _qty) : this(_type)
    {
        value = _value;
        qty = _qty;
    }

    // Heading
    public BoatAction(BoatActionType _type, float _value, bool _autoTwa) : this(_type)
    {
        value = _value;
        autoTwa = _autoTwa;
    }

    // Stealth
    public BoatAction(BoatActionType _type, int _qty) : this(_type)
    {
        qty = _qty;
    }

    public BoatAction Copy()
    {
        BoatAction copy = (BoatAction)MemberwiseClone();
        if (values != null)
            copy.values = (Value[])values.Clone();
        return copy;
    }

    /// <summary>
    /// Programs of a prog action, in its order
    /// </summary>
    public ProgData[] GetProgData()
    {
        int length = values != null ? values.Length : 0;
        ProgData[] progs = new ProgData[length];
        for (int i = 0; i < length; i++)
        {
            Value v = values[i];
            bool isTwa = v.autoTwa.HasValue && v.autoTwa.Value;
            progs[i] = new ProgData
            {
                TimeStamp = v.Timestamp,
                AutoTwa = isTwa,
                Twa = isTwa ? v.heading : float.NaN,
                Heading = isTwa ? float.NaN : v.heading,
                PresumedSail = Constants.SailsId.Jib,
                Lat = float.NaN,
                Lon = float.NaN
            };
        }
        return progs;
    }

    /// <summary>
    /// Waypoints of a wp action as (lon, lat, idx)
    /// </summary>
    public Vector3[] GetCoordsWithIndex()
    {
        int length = values != null ? values.Length : 0;
        Vector3[] coords = new Vector3[length];
        for (int i = 0; i < length; i++)
            coords[i] = new Vector3(values[i].lon, values[i].lat, values[i].idx);
        return coords;
    }

    /// <summary>
    /// The latest action of the given type, or null
    /// </summary>
    public static BoatAction GetBoatAction(List<BoatAction> actions, BoatActionType actionType)
    {
        BoatAction result = null;
        int count = actions != null ? actions.Count : 0;
        for (int i = 0; i < count; i++)
        {
            BoatAction action = actions[i];
            if (action == null || action.type != actionType)
                continue;
            if (result == null || action.ts >= result.ts)
                result = action;
        }
        return result;
    }

    /// <summary>
    /// The latest sail action; for an auto sail, autoSailEndTimestampS is the auto-sail end (s) still running when it was made, or null
    /// </summary>
    public static BoatAction GetSailBoatAction(List<BoatAction> actions, long raceStartTimestampS, long? autoSailEndTimestampS, out long? endTimestampS)
    {
        endTimestampS = null;
        BoatAction sailAction = GetBoatAction(actions, BoatActionType.sail);
        if (sailAction == null || float.IsNaN(sailAction.value) || sailAction.value < (float)Constants.SailsId.Auto)
            return sailAction;

        long actionTS = sailAction.TimestampS > raceStartTimestampS ? sailAction.TimestampS : raceStartTimestampS;
        if (autoSailEndTimestampS.HasValue && autoSailEndTimestampS.Value > actionTS)
            endTimestampS = autoSailEndTimestampS;
        return sailAction;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("{{ type : {0}, ts : {1}, value : {2}, autoTwa : {3}, qty : {4}", type, ts, value, autoTwa, qty);
        int length = values != null ? values.Length : 0;
        for (int i = 0; i < length; i++)
            sb.AppendFormat(", [{0}] lat : {1}, lon : {2}, idx : {3}, heading : {4}, ts : {5}", i, values[i].lat, values[i].lon, values[i].idx, values[i].heading, values[i].ts);
        return sb.Append(" }").ToString();
    }
}
