// Stand-in for UnityEngine.WWWForm (Unity cannot run here): fields sent url-encoded by a POST.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        internal byte[] Encode()
        {
            string body = string.Join("&", m_fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return Encoding.UTF8.GetBytes(body);
        }
    }
}
