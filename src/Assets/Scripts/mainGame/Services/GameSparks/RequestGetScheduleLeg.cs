/*
 * Wraps the "Leg_GetSchedule" event with no attributes. Call only forwards the callback and
 * optional handlers to the constructor.
 */
using UnityEngine;
using GameSparks.Core;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetScheduleLeg : RequestBase<ResponseGetScheduleLeg>
	{
		/// <summary>
		/// The rate argument is 0; attributes passed directly to the constructor are forwarded as
		/// they are.
		/// </summary>
		public RequestGetScheduleLeg(Action<ResponseGetScheduleLeg> callback, Action<ResponseGetScheduleLeg> RCErrorHandler = null, Action<ResponseGetScheduleLeg> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Leg_GetSchedule", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetScheduleLeg Call(Action<ResponseGetScheduleLeg> callback, Action<ResponseGetScheduleLeg> RCErrorHandler = null, Action<ResponseGetScheduleLeg> GSErrorHandler = null)
		{
			return new RequestGetScheduleLeg(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
