/*
 * Requests a welcome pack through the "Game_WelcomePack" event, optionally scoped to a race and
 * leg.
 */
using UnityEngine;
using GameSparks.Core;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetWelcomePack : RequestBase<ResponseGetWelcomePack>
	{
		/// <summary>
		/// The rate argument is 600, the largest literal used among these requests.
		/// </summary>
		public RequestGetWelcomePack(Action<ResponseGetWelcomePack> callback, Action<ResponseGetWelcomePack> RCErrorHandler = null, Action<ResponseGetWelcomePack> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_WelcomePack", callback, 600, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetWelcomePack Call(Action<ResponseGetWelcomePack> callback,
												 int raceId = 0, int legNum = 1,
												 Action<ResponseGetWelcomePack> RCErrorHandler = null, Action<ResponseGetWelcomePack> GSErrorHandler = null)
		{
			// The race and leg are attached only when both are positive. The default raceId 0, or
			// for example raceId 12 with legNum 0, sends no attributes at all.
			if (raceId > 0 && legNum > 0)
			{
				return new RequestGetWelcomePack(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", raceId), new GameSparksAttribute("leg_num", legNum));
			}

			return new RequestGetWelcomePack(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
