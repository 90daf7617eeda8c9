/*
 * Refloats a boat in a race leg through the "Game_Refloat" event. Call needs both the race id and
 * the leg number, with no defaults.
 */
using UnityEngine;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestRefloatBoat : RequestBase<ResponseRefloatBoat>
	{
		public RequestRefloatBoat(Action<ResponseRefloatBoat> callback, Action<ResponseRefloatBoat> RCErrorHandler = null, Action<ResponseRefloatBoat> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_Refloat", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestRefloatBoat Call(Action<ResponseRefloatBoat> callback, 
											  int raceId,
											  int legNum,
											  Action<ResponseRefloatBoat> RCErrorHandler = null, Action<ResponseRefloatBoat> GSErrorHandler = null)
		{
			// The keys are camelCase raceId and legNum, as in the boat-state requests, not the
			// snake_case race_id used by the reset request.
			return new RequestRefloatBoat(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("raceId", raceId), new GameSparksAttribute("legNum", legNum));
		}
	}
}
