/*
 * Builds a "Social_GetNbUnread" request with no attributes. Its only inputs are the callback and
 * the two optional error handlers passed to RequestBase.
 */
using System;

namespace Services.GameSparks {
	public class RequestSocialGetNbUnread : RequestBase<ResponseSocialGetNbUnread>
	{
		public RequestSocialGetNbUnread(Action<ResponseSocialGetNbUnread> callback, Action<ResponseSocialGetNbUnread> RCErrorHandler = null, Action<ResponseSocialGetNbUnread> GSErrorHandler = null, params GameSparksAttribute[] attributes)
			: base("Social_GetNbUnread", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
		}

		public static RequestSocialGetNbUnread Call(Action<ResponseSocialGetNbUnread> callback, Action<ResponseSocialGetNbUnread> RCErrorHandler = null, Action<ResponseSocialGetNbUnread> GSErrorHandler = null) {
			// No validation is done here, so this Call never returns null.
			return new RequestSocialGetNbUnread (callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
