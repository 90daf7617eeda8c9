using System;
using GameSparks.Core;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using DataTypes;
using Services.GameSparks;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to get the cards pack
	/// </summary>
	public class RequestGetCardsPack : RequestBase<ResponseGetCardsPack> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestGetCardsPack"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestGetCardsPack( Action<ResponseGetCardsPack> callback, Action<ResponseGetCardsPack> RCErrorHandler = null, Action<ResponseGetCardsPack> GSErrorHandler = null, params GameSparksAttribute[] attributes) : 
		base("Shop_GetCardsPack", callback, RequestBase<ResponseGetCardsPack>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		/// <summary>
		/// Creates the request for one race; legNum falls back to 1 when the caller omits it.
		/// </summary>
		public static RequestGetCardsPack Call(Action<ResponseGetCardsPack> callback, int raceId, int legNum = 1, Action<ResponseGetCardsPack> RCErrorHandler = null, Action<ResponseGetCardsPack> GSErrorHandler = null)
		{
			// Attribute keys are snake_case here, unlike the camelCase keys in RequestGetCities,
			// so copy each key exactly when adding attributes.
			return new RequestGetCardsPack(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", raceId), new GameSparksAttribute("leg_num", legNum));
		}
	}
}
