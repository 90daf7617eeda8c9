/*
 * Fetches a user's card for a race and leg through the "User_GetCard" event. Call builds the three
 * attributes and returns the request.
 */
using UnityEngine;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetUserCard : RequestBase<ResponseGetUserCard>
	{
		/// <summary>
		/// The rate argument is 60, higher than the 0 or 1 that most requests here pass.
		/// </summary>
		public RequestGetUserCard(Action<ResponseGetUserCard> callback, Action<ResponseGetUserCard> RCErrorHandler = null, Action<ResponseGetUserCard> GSErrorHandler = null, params GameSparksAttribute[] attributes)
			: base("User_GetCard", callback, 60, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetUserCard Call(Action<ResponseGetUserCard> callback, string user_id, int race_id, int leg_num,
		                                      Action<ResponseGetUserCard> RCErrorHandler = null, Action<ResponseGetUserCard> GSErrorHandler = null)
		{
			// The keys are snake_case (user_id, race_id, leg_num) and match the parameter names.
			return new RequestGetUserCard(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("user_id", user_id), new GameSparksAttribute("race_id", race_id), new GameSparksAttribute("leg_num", leg_num));
		}
	}
}
