/*
 * Loads account details through the SDK's AccountDetailsRequest instead of an event key. The
 * result is reported through the base's _OnRequestCallback path.
 */
using GameSparks.Api.Requests;
using System;

namespace Services.GameSparks
{
	public class RequestLoadUserDetails : RequestBase<ResponseLoadUserDetails>
	{
		public RequestLoadUserDetails(Action<ResponseLoadUserDetails> callback, Action<ResponseLoadUserDetails> RCErrorHandler = null, Action<ResponseLoadUserDetails> GSErrorHandler = null)
		{
			// Clears the base's RC error check flag for this request.
			m_shouldCheckRCErrors = false;

			m_callback			= callback;
			m_GSErrorHandler	= GSErrorHandler;
			m_RCErrorHandler	= RCErrorHandler;

			// The handlers are stored before Send so that _OnRequestCallback finds them when the
			// response arrives.
			new AccountDetailsRequest().Send(_OnRequestCallback);
		}

		public static RequestLoadUserDetails Call(Action<ResponseLoadUserDetails> callback, Action<ResponseLoadUserDetails> RCErrorHandler = null, Action<ResponseLoadUserDetails> GSErrorHandler = null)
		{
			return new RequestLoadUserDetails(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
