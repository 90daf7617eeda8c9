using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to claim credits.
	/// </summary>
	public class RequestClaimCredits : RequestBase<ResponseClaimCredits>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestClaimCredits"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestClaimCredits(Action<ResponseClaimCredits> callback, Action<ResponseClaimCredits> RCErrorHandler = null, Action<ResponseClaimCredits> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Game_ClaimCredits", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
			
		}
		
		public static RequestClaimCredits Call(Action<ResponseClaimCredits> callback, int race_id, int leg_num, string type, Action<ResponseClaimCredits> RCErrorHandler = null, Action<ResponseClaimCredits> GSErrorHandler = null)
		{
			return new RequestClaimCredits (callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute ("race_id", race_id), new GameSparksAttribute ("leg_num", leg_num), new GameSparksAttribute ("type", type));
		}
	}
}
