// Stand-in for the GameSparks SDK's GSRequestData (the GameSparks service is gone): a GSData that a
// request fills before it is sent.
using System.Collections.Generic;

namespace GameSparks.Core
{
    public class GSRequestData : GSData
    {
        public GSRequestData()
        {
        }

        /// <summary>A request object holding a copy of the data's fields.</summary>
        public GSRequestData(GSData data) : base(new Dictionary<string, object>(data.BaseData))
        {
        }

        GSRequestData Add(string key, object value)
        {
            BaseData[key] = value;
            return this;
        }

        public GSRequestData AddString(string key, string value) { return Add(key, value); }
        public GSRequestData AddNumber(string key, long value) { return Add(key, value); }
        public GSRequestData AddNumber(string key, double value) { return Add(key, value); }
        public GSRequestData AddBoolean(string key, bool value) { return Add(key, value); }
        public GSRequestData AddObject(string key, GSData value) { return Add(key, value); }
        public GSRequestData AddObjectList(string key, List<GSData> value) { return Add(key, value); }
    }
}
