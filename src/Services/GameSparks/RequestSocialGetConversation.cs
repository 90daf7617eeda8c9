/*
 * Builds a "Social_GetConversation" request that carries one "user_id" attribute. It passes the
 * callback and both optional error handlers to RequestBase, along with a 0.0f argument.
 */
using System;
using UnityEngine;

namespace Services.GameSparks {
	public class RequestSocialGetConversation : RequestBase<ResponseSocialGetConversation>
	{
		public RequestSocialGetConversation(Action<ResponseSocialGetConversation> callback, Action<ResponseSocialGetConversation> RCErrorHandler = null, Action<ResponseSocialGetConversation> GSErrorHandler = null, params GameSparksAttribute[] attributes)
			: base("Social_GetConversation", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
		}

		public static RequestSocialGetConversation Call(Action<ResponseSocialGetConversation> callback, string user_id, Action<ResponseSocialGetConversation> RCErrorHandler = null, Action<ResponseSocialGetConversation> GSErrorHandler = null) {
			// A null or empty user_id is reported by calling the callback with a null response and
			// then returning null. Callers must therefore handle both a null return and a null
			// response.
			if ((user_id == null) || (user_id == string.Empty)) {
				Debug.LogError ("[RequestSocialGetConversation][Call] user_id is null or empty".ColorTo ("ff4000ff"));
				if (null != callback) {
					callback (null);
				}
				return null;
			}
			return new RequestSocialGetConversation (callback, RCErrorHandler, GSErrorHandler,
				new GameSparksAttribute ("user_id", user_id));
		}
	}
}
