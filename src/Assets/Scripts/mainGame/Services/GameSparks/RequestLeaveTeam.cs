/*
 * Leaves a team through the "Team_Leave" event with no attributes; the request does not name a
 * team.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestLeaveTeam : RequestBase<ResponseLeaveTeam>
	{
		/// <summary>
		/// The rate argument is 0; the constructor adds nothing beyond what it hands to the base.
		/// </summary>
		public RequestLeaveTeam(Action<ResponseLeaveTeam> callback, Action<ResponseLeaveTeam> RCErrorHandler = null, Action<ResponseLeaveTeam> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Team_Leave", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestLeaveTeam Call(Action<ResponseLeaveTeam> callback, Action<ResponseLeaveTeam> RCErrorHandler = null, Action<ResponseLeaveTeam> GSErrorHandler = null)
		{
			return new RequestLeaveTeam(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
