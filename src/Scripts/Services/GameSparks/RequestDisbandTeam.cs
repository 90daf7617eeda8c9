using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestDisbandTeam : RequestBase<ResponseDisbandTeam> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestDisbandTeam"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestDisbandTeam(Action<ResponseDisbandTeam> callback, Action<ResponseDisbandTeam> RCErrorHandler = null, Action<ResponseDisbandTeam> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Team_Disband", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		public static RequestDisbandTeam Call(Action<ResponseDisbandTeam> callback, Action<ResponseDisbandTeam> RCErrorHandler = null, Action<ResponseDisbandTeam> GSErrorHandler = null)
		{
			return new RequestDisbandTeam(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
