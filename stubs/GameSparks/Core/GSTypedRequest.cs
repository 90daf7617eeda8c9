// Stand-in for the GameSparks SDK's GSTypedRequest (the GameSparks service is gone): a request's JSON
// object, sent to the stand-in server; its answer is read into the request's response type.
using System;

namespace GameSparks.Core
{
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse
    {
        protected readonly GSRequestData m_request = new GSRequestData();
        readonly Func<GSData, TResponse> m_read;

        protected GSTypedRequest(string requestClass, Func<GSData, TResponse> read)
        {
            m_request.AddString("@class", requestClass);
            m_read = read;
        }

        protected TRequest Set(string key, object value)
        {
            m_request.BaseData[key] = value;
            return (TRequest)this;
        }

        /// <summary>Data handed to the server's script along with the request.</summary>
        public TRequest SetScriptData(GSRequestData data)
        {
            return Set("scriptData", data);
        }

        /// <summary>Sends the request; the callback gets the answer, whether it succeeded or not.</summary>
        public void Send(Action<TResponse> callback)
        {
            Send(callback, callback);
        }

        /// <summary>Sends the request; one callback for a success, the other for an answer with errors.</summary>
        public void Send(Action<TResponse> success, Action<TResponse> error)
        {
            GS.Send(m_request, answer =>
            {
                TResponse response = m_read(answer);
                (response.HasErrors ? error : success)?.Invoke(response);
            });
        }
    }
}
