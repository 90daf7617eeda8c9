using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to notice the player has finished all the leg preparations.
	/// </summary>
	public class RequestEndLegPrep : RequestBase<ResponseEndLegPrep>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestEndLegPrep"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestEndLegPrep(Action<ResponseEndLegPrep> callback, Action<ResponseEndLegPrep> RCErrorHandler = null, Action<ResponseEndLegPrep> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Game_EndLegPrep", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		public static RequestEndLegPrep Call(Action<ResponseEndLegPrep> callback, int raceId, int legNum = 1, Action<ResponseEndLegPrep> RCErrorHandler = null, Action<ResponseEndLegPrep> GSErrorHandler = null)
		{
			return new RequestEndLegPrep(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("raceId", raceId), new GameSparksAttribute("legNum", legNum));
		}
	}
}
