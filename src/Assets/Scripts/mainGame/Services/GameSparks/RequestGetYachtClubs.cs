/*
 * Wraps the "Meta_GetYachtClubs" event, which takes no attributes, using the base's one-hour rate
 * constant. Call forwards the callback and optional handlers to the constructor and returns the
 * result.
 */
using GameSparks.Core;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetYachtClubs : RequestBase<ResponseGetYachtClubs>
	{
		/// <summary>
		/// Attributes given directly to the constructor are still forwarded to the base.
		/// </summary>
		public RequestGetYachtClubs(Action<ResponseGetYachtClubs> callback, Action<ResponseGetYachtClubs> RCErrorHandler = null, Action<ResponseGetYachtClubs> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Meta_GetYachtClubs", callback, RequestBase<ResponseGetYachtClubs>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetYachtClubs Call(Action<ResponseGetYachtClubs> callback, Action<ResponseGetYachtClubs> RCErrorHandler = null, Action<ResponseGetYachtClubs> GSErrorHandler = null)
		{
			return new RequestGetYachtClubs(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
