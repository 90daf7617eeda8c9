/*
 * Fetches a boat's track for a race leg through the Game_GetBoatTrack log event, with responses
 * cached for 5 seconds.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestGetBoatTrack : RequestBase<ResponseGetBoatTrack>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestGetBoatTrack"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestGetBoatTrack(Action<ResponseGetBoatTrack> callback, Action<ResponseGetBoatTrack> RCErrorHandler = null, Action<ResponseGetBoatTrack> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Game_GetBoatTrack", callback, 5.0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetBoatTrack Call(Action<ResponseGetBoatTrack> callback, string user_id, int race_id, int leg_num, Action<ResponseGetBoatTrack> RCErrorHandler = null, Action<ResponseGetBoatTrack> GSErrorHandler = null)
		{
			// When set on the event, user_id, race_id and leg_num all enter the cache key along
			// with the requesting player's id. Asking for the same boat and leg again within 5 s
			// reuses the previous valid reply, while another boat or leg triggers a new request.
			return new RequestGetBoatTrack (callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute ("user_id", user_id), new GameSparksAttribute ("race_id", race_id), new GameSparksAttribute ("leg_num", leg_num));
		}
	}
}
