/*
 * Checks a partner code for a race through the Game_CheckPartnerCode log event, caching the reply
 * for 60 seconds per race, code and player.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestCheckPartnerCode : RequestBase<ResponseCheckPartnerCode> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestCheckPartnerCode"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestCheckPartnerCode(Action<ResponseCheckPartnerCode> callback, Action<ResponseCheckPartnerCode> RCErrorHandler = null, Action<ResponseCheckPartnerCode> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Game_CheckPartnerCode", callback, 60f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		public static RequestCheckPartnerCode Call(Action<ResponseCheckPartnerCode> callback, int race_id, string partner_code, Action<ResponseCheckPartnerCode> RCErrorHandler = null, Action<ResponseCheckPartnerCode> GSErrorHandler = null)
		{
			// When set on the event, the race id and the code both enter the cache key. A repeated
			// check of the same pair within 60 s is then answered from the cache without a server
			// call, as long as the player id is known and the earlier reply was valid.
			return new RequestCheckPartnerCode(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", race_id), new GameSparksAttribute("partner_code", partner_code));
		}
	}
}
