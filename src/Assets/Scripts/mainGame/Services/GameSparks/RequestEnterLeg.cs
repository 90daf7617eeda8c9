/*
 * Sends the "Game_EnterLeg" event for a race leg. It reuses the boat-state response type, so the
 * callback receives a ResponseGetBoatState.
 */
using UnityEngine;
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestEnterLeg : RequestBase<ResponseGetBoatState>
	{
		public RequestEnterLeg(Action<ResponseGetBoatState> callback, Action<ResponseGetBoatState> RCErrorHandler = null, Action<ResponseGetBoatState> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_EnterLeg", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestEnterLeg Call(Action<ResponseGetBoatState> callback, 
											int raceId, int legNum = 1, string partnerCode = null, 
											Action<ResponseGetBoatState> RCErrorHandler = null, Action<ResponseGetBoatState> GSErrorHandler = null)
		{
			// partnerCode is attached even when it is null (the default), and legNum defaults to
			// 1. For example, Call(cb, 9) sends raceId 9, legNum 1 and a null partnerCode.
			return new RequestEnterLeg(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("raceId", raceId), new GameSparksAttribute("legNum", legNum), new GameSparksAttribute("partnerCode", partnerCode));
		}
	}
}
