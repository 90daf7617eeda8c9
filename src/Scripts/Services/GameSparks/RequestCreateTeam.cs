/*
 * Creates a team through the Team_Create log event with no caching. The zero call rate also evicts
 * any cached entry under the same key.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestCreateTeam : RequestBase<ResponseCreateTeam> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestCreateTeam"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestCreateTeam(Action<ResponseCreateTeam> callback, Action<ResponseCreateTeam> RCErrorHandler = null, Action<ResponseCreateTeam> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Team_Create", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		/// <summary>
		/// The optional arguments come before the error handlers, so passing handlers by position
		/// means supplying password, country and vsrMinLevel first, or naming the handlers.
		/// </summary>
		public static RequestCreateTeam Call(Action<ResponseCreateTeam> callback, string name, string badgeId, string desc, string type, string password = null, string country = null, int vsrMinLevel = 0,  Action<ResponseCreateTeam> RCErrorHandler = null, Action<ResponseCreateTeam> GSErrorHandler = null)
		{
			// All seven attributes are always passed, even when password or country is null.
			// vsr_level carries vsrMinLevel only when it is positive, so 3 sends 3 while 0 or -2
			// send null.
			return new RequestCreateTeam(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("name", name), new GameSparksAttribute("badge_id", badgeId), new GameSparksAttribute("desc", desc), new GameSparksAttribute("type", type), new GameSparksAttribute("password", password), new GameSparksAttribute("country", country),
				vsrMinLevel > 0 ? new GameSparksAttribute("vsr_level", vsrMinLevel) : new GameSparksAttribute("vsr_level", null));
		}
	}
}
