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
	/// Request to buy a new card pack.
	/// </summary>
	public class RequestBuyCardsPack : RequestBase<ResponseBuyCardsPack> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestBuyCardsPack"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestBuyCardsPack( Action<ResponseBuyCardsPack> callback, Action<ResponseBuyCardsPack> RCErrorHandler = null, Action<ResponseBuyCardsPack> GSErrorHandler = null, params GameSparksAttribute[] attributes) : 
		base("Shop_BuyCardsPack", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestBuyCardsPack Call(Action<ResponseBuyCardsPack> callback, int raceId, int legNum, string code, Action<ResponseBuyCardsPack> RCErrorHandler = null, Action<ResponseBuyCardsPack> GSErrorHandler = null)
		{
			return new RequestBuyCardsPack(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", raceId), new GameSparksAttribute("leg_num", legNum), new GameSparksAttribute("code", code));
		}
	}
}
