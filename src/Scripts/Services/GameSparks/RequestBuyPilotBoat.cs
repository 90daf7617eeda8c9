using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to buy a move to the pilot boat.
	/// </summary>
	public class RequestBuyPilotBoat : RequestBase<ResponseBuyPilotBoat>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestBuyPilotBoat"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestBuyPilotBoat(Action<ResponseBuyPilotBoat> callback, Action<ResponseBuyPilotBoat> RCErrorHandler = null, Action<ResponseBuyPilotBoat> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Game_MoveToPilotBoat", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		public static RequestBuyPilotBoat Call(Action<ResponseBuyPilotBoat> callback, int race_id, int leg_num, Action<ResponseBuyPilotBoat> RCErrorHandler = null, Action<ResponseBuyPilotBoat> GSErrorHandler = null)
		{
			return new RequestBuyPilotBoat(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", race_id), new GameSparksAttribute("leg_num", leg_num));
		}
	}
}
