using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to get all messages for a given language.
	/// </summary>
	public class RequestGetCommunityMessages : RequestBase<ResponseGetCommunityMessages>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestGetCommunityMessages"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestGetCommunityMessages(Action<ResponseGetCommunityMessages> callback, Action<ResponseGetCommunityMessages> RCErrorHandler = null, Action<ResponseGetCommunityMessages> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_GetCommunityMessages", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
			
		}
		
		public static RequestGetCommunityMessages Call(Action<ResponseGetCommunityMessages> callback, string lang = null, Action<ResponseGetCommunityMessages> RCErrorHandler = null, Action<ResponseGetCommunityMessages> GSErrorHandler = null)
		{
			return new RequestGetCommunityMessages(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("lang", lang));
		}
	}
}
