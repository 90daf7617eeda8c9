/*
 * Sends a "Game_BuyAction" event for an action identified by race, leg and action id, with an
 * optional index. Call assembles these as four attributes.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
	public class RequestPurchaseOption : RequestBase<ResponsePurchaseOption>
	{
		public RequestPurchaseOption(Action<ResponsePurchaseOption> callback, Action<ResponsePurchaseOption> RCErrorHandler = null, Action<ResponsePurchaseOption> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_BuyAction", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{			
		}

		public static RequestPurchaseOption Call(Action<ResponsePurchaseOption> callback, 
												 int race_id, int leg_num, string action_id, int index = -1,
												 Action<ResponsePurchaseOption> RCErrorHandler = null, Action<ResponsePurchaseOption> GSErrorHandler = null)
		{
			// The index defaults to -1 and is sent even then, so the event always gets all four
			// keys. The keys are snake_case (race_id, leg_num, action_id, index).
			return new RequestPurchaseOption(callback, RCErrorHandler, GSErrorHandler, 
				  new GameSparksAttribute("race_id", race_id),
				  new GameSparksAttribute("leg_num", leg_num),
				  new GameSparksAttribute("action_id", action_id),
				  new GameSparksAttribute("index", index));
		}
	}
}
