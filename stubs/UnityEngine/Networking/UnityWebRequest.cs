// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity cannot run here): GET and form POST
// requests through WebFetch, yielded by coroutines as an AsyncOperation that ends on a later frame.
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        readonly string m_url;
        readonly string m_method;
        readonly byte[] m_body;
        WebFetch m_fetch;
        UnityWebRequestAsyncOperation m_operation;

        UnityWebRequest(string url, string method, byte[] body)
        {
            m_url = url;
            m_method = method;
            m_body = body;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", null); }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, "POST", formData.Encode()); }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get { return m_fetch != null && m_fetch.m_isDone && m_fetch.m_networkError; } }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_operation != null) { return m_operation; }
            m_operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_fetch = new WebFetch(m_url, m_method, m_body, "application/x-www-form-urlencoded", () =>
            {
                downloadHandler.m_data = m_fetch.m_data;
                m_operation.Complete();
            });
            return m_operation;
        }

        public void Abort() { m_fetch?.Abort(); }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler
    {
        internal byte[] m_data;
        public string text { get { return m_data == null ? null : Encoding.UTF8.GetString(m_data); } }
    }
}
