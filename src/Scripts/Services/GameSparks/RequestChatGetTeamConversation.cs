using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to get team chat conversation.
	/// </summary>
	public class RequestChatGetTeamConversation : RequestBase<ResponseChatGetTeamConversation>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestChatGetTeamConversation"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestChatGetTeamConversation(Action<ResponseChatGetTeamConversation> callback, Action<ResponseChatGetTeamConversation> RCErrorHandler = null, Action<ResponseChatGetTeamConversation> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Team_MessageGetList", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		public static RequestChatGetTeamConversation Call(Action<ResponseChatGetTeamConversation> callback, Action<ResponseChatGetTeamConversation> RCErrorHandler = null, Action<ResponseChatGetTeamConversation> GSErrorHandler = null)
		{
			return new RequestChatGetTeamConversation(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
