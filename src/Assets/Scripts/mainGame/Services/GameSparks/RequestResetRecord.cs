/*
 * Sends the "Game_ResetAttempt" event for a race leg, with snake_case race_id and leg_num
 * attributes.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestResetRecord : RequestBase<ResponseResetRecord>
	{
		public RequestResetRecord(Action<ResponseResetRecord> callback, Action<ResponseResetRecord> RCErrorHandler = null, Action<ResponseResetRecord> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_ResetAttempt", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestResetRecord Call(Action<ResponseResetRecord> callback,
											  int raceId, int legNum = 1,
											  Action<ResponseResetRecord> RCErrorHandler = null, Action<ResponseResetRecord> GSErrorHandler = null)
		{
			// legNum defaults to 1, so Call(cb, 8) sends race_id 8 and leg_num 1.
			return new RequestResetRecord(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", raceId), new GameSparksAttribute("leg_num", legNum));
		}
	}
}
