/*
 * Joins a team through the "Team_Join" event. Call sends the team id and an optional password.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestJoinTeam : RequestBase<ResponseJoinTeam>
	{
		public RequestJoinTeam(Action<ResponseJoinTeam> callback, Action<ResponseJoinTeam> RCErrorHandler = null, Action<ResponseJoinTeam> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Team_Join", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestJoinTeam Call(Action<ResponseJoinTeam> callback, string teamId, string password = null, Action<ResponseJoinTeam> RCErrorHandler = null, Action<ResponseJoinTeam> GSErrorHandler = null)
		{
			// The password is always attached and is null when omitted, so open and protected
			// joins send the same two keys.
			return new RequestJoinTeam(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("team_id", teamId), new GameSparksAttribute("password", password));
		}
	}
}
