using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to ban a crewmate
	/// </summary>
	public class RequestBanTeamMember : RequestBase<ResponseBanTeamMember> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestBanTeamMember"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestBanTeamMember(Action<ResponseBanTeamMember> callback, Action<ResponseBanTeamMember> RCErrorHandler = null, Action<ResponseBanTeamMember> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Team_PlayerBan", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
			
		}
		
		public static RequestBanTeamMember Call(Action<ResponseBanTeamMember> callback, string userId, Action<ResponseBanTeamMember> RCErrorHandler = null, Action<ResponseBanTeamMember> GSErrorHandler = null)
		{
			return new RequestBanTeamMember(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute ("player_id", userId));
		}
	}
}
