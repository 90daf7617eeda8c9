/*
 * Fetches one team by id through the "Team_Get" event. Call wraps the id as a single attribute.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestGetTeam : RequestBase<ResponseGetTeam>
	{
		/// <summary>
		/// Static and writable. Every constructor call sets it back to 1, while the base receives
		/// the literal 1.
		/// </summary>
		public static float CallRateS = 1;

		public RequestGetTeam(Action<ResponseGetTeam> callback, Action<ResponseGetTeam> RCErrorHandler = null, Action<ResponseGetTeam> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Team_Get", callback, 1, RCErrorHandler, GSErrorHandler, attributes)
		{
			RequestGetTeam.CallRateS = 1;
		}

		public static RequestGetTeam Call(Action<ResponseGetTeam> callback, string teamId, Action<ResponseGetTeam> RCErrorHandler = null, Action<ResponseGetTeam> GSErrorHandler = null)
		{
			// The id is sent under the key team_id, the same key that the join request uses.
			return new RequestGetTeam(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("team_id", teamId));
		}
	}
}
