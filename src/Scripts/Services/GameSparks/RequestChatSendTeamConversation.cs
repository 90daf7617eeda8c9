using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Sends a message to the chat.
	/// </summary>
	public class RequestChatSendTeamConversation : RequestBase<ResponseSocialSendConversation>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestChatSendTeamConversation"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestChatSendTeamConversation(Action<ResponseSocialSendConversation> callback, Action<ResponseSocialSendConversation> RCErrorHandler = null, Action<ResponseSocialSendConversation> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Team_MessageSend", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{			
		}
		
		public static RequestChatSendTeamConversation Call(Action<ResponseSocialSendConversation> callback, string msg, Action<ResponseSocialSendConversation> RCErrorHandler = null, Action<ResponseSocialSendConversation> GSErrorHandler = null)
		{
			if (msg == null || msg == string.Empty)
			{
				Debug.LogError("[RequestSocialSendConversation][Call] msg is null or empty".ColorTo("ff4000ff"));
				return null;
			}

			return new RequestChatSendTeamConversation (callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("text", msg));
		}
	}
}
