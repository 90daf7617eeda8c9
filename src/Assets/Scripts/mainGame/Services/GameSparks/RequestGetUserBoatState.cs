/*
 * Reads a boat state for a race and leg through the "Game_GetBoatState" event, returning the same
 * response type as entering a leg.
 */
using UnityEngine;
using GameSparks.Core;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetUserBoatState : RequestBase<ResponseGetBoatState>
	{
		public RequestGetUserBoatState(Action<ResponseGetBoatState> callback, Action<ResponseGetBoatState> RCErrorHandler = null, Action<ResponseGetBoatState> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_GetBoatState", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetUserBoatState Call(Action<ResponseGetBoatState> callback,
												   int raceId, int legNum = 1, bool withLegInfos = false,
												   Action<ResponseGetBoatState> RCErrorHandler = null, Action<ResponseGetBoatState> GSErrorHandler = null)
		{
			// All three attributes are always sent, with camelCase keys. For example, Call(cb, 5)
			// sends raceId 5, legNum 1 and withLegInfos false.
			return new RequestGetUserBoatState(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("raceId", raceId), new GameSparksAttribute("legNum", legNum), new GameSparksAttribute("withLegInfos", withLegInfos));
		}
	}
}
