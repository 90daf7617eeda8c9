// Stand-in for UnityEngine.WWW (Unity cannot run here): a GET through the same transport as
// UnityWebRequest (file:// reads the file, http(s) uses HttpClient), yielded by coroutines until
// it ends on a later frame.
using System;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebFetch m_fetch;

        public WWW(string url) { m_fetch = new WebFetch(url, "GET", null, null, null); }

        public override bool keepWaiting { get { return !isDone; } }
        public bool isDone { get { return m_fetch.m_isDone; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_fetch.m_error : null; } }
        public byte[] bytes { get { return isDone ? m_fetch.m_data : null; } }
        public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }

        /// <summary>A new texture of the downloaded image; null if the data is not an image.</summary>
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                return bytes != null && t.LoadImage(bytes) ? t : null;
            }
        }

        public void Dispose() { m_fetch.Abort(); }
    }
}
