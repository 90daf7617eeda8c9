/*
 * Makes a team member coach through the "Team_PlayerBeCoach" event; Call takes the member's user
 * id.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestMakeTeamCoach : RequestBase<ResponseMakeTeamCoach>
	{
		public RequestMakeTeamCoach(Action<ResponseMakeTeamCoach> callback, Action<ResponseMakeTeamCoach> RCErrorHandler = null, Action<ResponseMakeTeamCoach> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Team_PlayerBeCoach", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestMakeTeamCoach Call(Action<ResponseMakeTeamCoach> callback, string userId, Action<ResponseMakeTeamCoach> RCErrorHandler = null, Action<ResponseMakeTeamCoach> GSErrorHandler = null)
		{
			// The userId parameter is sent under the key player_id, so the key and the parameter
			// names differ.
			return new RequestMakeTeamCoach(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("player_id", userId));
		}
	}
}
