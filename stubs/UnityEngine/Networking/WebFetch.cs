// Stand-in for the transport under UnityWebRequest and WWW (Unity cannot run here): a file:// URL
// reads the file; a stand-in service's URL is answered in process (InProcess); other http(s) goes
// through HttpClient on a background task. Either way the request ends on a later frame of the Engine
// loop, which takes the answer (waiting for it if need be, so runs stay repeatable). With no network
// here, http(s) ends in a connection error.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebFetch
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        readonly Task m_task;
        readonly Action m_onDone;
        internal byte[] m_data;
        internal string m_error;
        internal bool m_networkError;
        internal bool m_isDone;

        /// <summary>Stand-in setting: answers the URLs of a stand-in service in process (null: not one of them).</summary>
        internal static Func<string, byte[], byte[]> InProcess;

        internal WebFetch(string url, string method, byte[] body, string contentType, Action onDone)
        {
            m_onDone = onDone;
            byte[] local = url != null && InProcess != null ? InProcess(url, body) : null;
            if (local != null) { m_data = local; }
            else if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) { ReadFile(url); }
            else { m_task = Task.Run(() => Send(url, method, body, contentType)); }
            Engine.RunLater(Finish);
        }

        internal void Abort() { m_cancel.Cancel(); }

        void ReadFile(string url)
        {
            // file:///path and file:////path (a prefix before an absolute path) both name /path
            // (a query such as "?v=2" is not part of the file's name)
            string local = url.Substring("file:".Length);
            int query = local.IndexOf('?');
            if (query >= 0) { local = local.Substring(0, query); }
            string path = "/" + Uri.UnescapeDataString(local).TrimStart('/');
            try { m_data = File.ReadAllBytes(path); }
            catch (Exception e) { Fail(e.Message); }
        }

        async Task Send(string url, string method, byte[] body, string contentType)
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    }
                    using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token))
                    {
                        m_data = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode) { m_error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase; }
                    }
                }
            }
            catch (OperationCanceledException) when (m_cancel.IsCancellationRequested) { Fail("Request aborted"); }
            catch (Exception e) { Fail(e.InnerException != null ? e.InnerException.Message : e.Message); }
        }

        void Fail(string error)
        {
            m_data = null;
            m_error = error;
            m_networkError = true;
        }

        void Finish()
        {
            if (m_task != null) { m_task.Wait(); }
            m_isDone = true;
            m_onDone?.Invoke();
        }
    }
}
