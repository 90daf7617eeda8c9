// Stand-in for the GameSparks SDK's GSData (the GameSparks service is gone): a JSON object held as
// MiniJSON's shapes, with typed getters that answer null when a key is missing or of another type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameSparks.Core
{
    public class GSData
    {
        readonly Dictionary<string, object> m_data;

        public GSData()
        {
            m_data = new Dictionary<string, object>();
        }

        public GSData(IDictionary<string, object> data)
        {
            m_data = data as Dictionary<string, object> ?? new Dictionary<string, object>(data ?? new Dictionary<string, object>());
        }

        /// <summary>The object's fields (shared, not copied).</summary>
        public Dictionary<string, object> BaseData { get { return m_data; } }

        public string JSON { get { return GSJson.Write(m_data); } }

        public bool ContainsKey(string key)
        {
            return key != null && m_data.ContainsKey(key);
        }

        object Get(string key)
        {
            return key != null && m_data.TryGetValue(key, out object value) ? value : null;
        }

        static double? ToNumber(object value)
        {
            switch (value)
            {
                case null: return null;
                case bool _: return null;
                case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (double?)null;
                case IConvertible c: return c.ToDouble(CultureInfo.InvariantCulture);
                default: return null;
            }
        }

        public string GetString(string key)
        {
            object value = Get(key);
            return value is string || value is IConvertible ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        public int? GetInt(string key)
        {
            double? n = ToNumber(Get(key));
            return n.HasValue ? (int)n.Value : (int?)null;
        }

        public long? GetLong(string key)
        {
            object value = Get(key);
            if (value is long l)
            {
                return l;
            }
            double? n = ToNumber(value);
            return n.HasValue ? (long)n.Value : (long?)null;
        }

        public float? GetFloat(string key)
        {
            double? n = ToNumber(Get(key));
            return n.HasValue ? (float)n.Value : (float?)null;
        }

        public bool? GetBoolean(string key)
        {
            return Get(key) as bool?;
        }

        public GSData GetGSData(string key)
        {
            return AsData(Get(key));
        }

        static GSData AsData(object value)
        {
            if (value is GSData data)
            {
                return data;
            }
            return value is IDictionary<string, object> dict ? new GSData(dict) : null;
        }

        public List<GSData> GetGSDataList(string key)
        {
            return Get(key) is IEnumerable<object> list ? list.Select(AsData).Where(d => d != null).ToList() : null;
        }

        public List<string> GetStringList(string key)
        {
            return Get(key) is IEnumerable<object> list ? list.Select(v => v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture)).ToList() : null;
        }

        public List<int> GetIntList(string key)
        {
            return Get(key) is IEnumerable<object> list ? list.Select(ToNumber).Where(n => n.HasValue).Select(n => (int)n.Value).ToList() : null;
        }

        public override string ToString()
        {
            return JSON;
        }
    }
}
