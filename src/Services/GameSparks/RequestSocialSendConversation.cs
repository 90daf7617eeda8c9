/*
 * Builds a "Social_SendMessage" request that carries "user_id" and "msg" attributes, after
 * rejecting null or empty input.
 */
using System;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks {
	public class RequestSocialSendConversation : RequestBase<ResponseSocialSendConversation>
	{
		public RequestSocialSendConversation(Action<ResponseSocialSendConversation> callback, Action<ResponseSocialSendConversation> RCErrorHandler = null, Action<ResponseSocialSendConversation> GSErrorHandler = null, params GameSparksAttribute[] attributes)
			: base("Social_SendMessage", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
		}

		public static RequestSocialSendConversation Call(Action<ResponseSocialSendConversation> callback, string user_id, string msg, Action<ResponseSocialSendConversation> RCErrorHandler = null, Action<ResponseSocialSendConversation> GSErrorHandler = null) {
			
			// Each check logs an error and returns null without calling the callback, unlike
			// RequestSocialGetConversation. A caller learns of the rejection only from the null
			// return.
			if ((user_id == null) || (user_id == string.Empty)) {
				Debug.LogError("[RequestSocialSendConversation][Call] user_id is null or empty".ColorTo("ff4000ff"));
				return null;
			}

			if ((msg == null) || (msg == string.Empty)) {
				Debug.LogError("[RequestSocialSendConversation][Call] msg is null or empty".ColorTo("ff4000ff"));
				return null;
			}

			// Both values are sent as given, with no trimming or length limit on msg.
			return new RequestSocialSendConversation (callback, RCErrorHandler, GSErrorHandler, 
				new GameSparksAttribute ("user_id", user_id),
				new GameSparksAttribute ("msg", msg));
		}
	}
}
