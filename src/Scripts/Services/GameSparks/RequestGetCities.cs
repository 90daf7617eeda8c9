/*
 * Builds a "Meta_GetCities" request whose country and admin codes travel as named attributes, with
 * the typed response going to the callback or one of the two error handlers.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Unlike most requests here, which pass 0f, this one hands the base constructor the inherited
	/// CallRateOneHourS rate.
	/// </summary>
	public class RequestGetCities : RequestBase<ResponseGetCities>
	{			
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestGetCities"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestGetCities(Action<ResponseGetCities> callback, Action<ResponseGetCities> RCErrorHandler = null, Action<ResponseGetCities> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		base("Meta_GetCities", callback, RequestBase<ResponseGetCities>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
		{
			
		}
		
		/// <summary>
		/// Both codes default to empty strings, so a call without them still sends both attributes,
		/// just empty.
		/// </summary>
		public static RequestGetCities Call(Action<ResponseGetCities> callback, string countryCode = "", string adminCode = "", Action<ResponseGetCities> RCErrorHandler = null, Action<ResponseGetCities> GSErrorHandler = null)
		{
			// Codes are passed through unchecked; null is not replaced by the empty default.
			return new RequestGetCities(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute ("countryCode", countryCode), new GameSparksAttribute ("adminCode", adminCode));
		}
	}
}
