using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to get chat conversation list.
	/// </summary>
	public class RequestChatGetConversationList : RequestBase<ResponseChatGetConversationList>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestChatGetConversationList"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestChatGetConversationList(Action<ResponseChatGetConversationList> callback, Action<ResponseChatGetConversationList> RCErrorHandler = null, Action<ResponseChatGetConversationList> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_GetConversationList", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		public static RequestChatGetConversationList Call(Action<ResponseChatGetConversationList> callback,  Action<ResponseChatGetConversationList> RCErrorHandler = null, Action<ResponseChatGetConversationList> GSErrorHandler = null)
		{
			return new RequestChatGetConversationList(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
