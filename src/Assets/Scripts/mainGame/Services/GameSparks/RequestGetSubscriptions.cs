/*
 * Builds a Shop_GetSubscriptions request that carries no attributes of its own, and gives the base
 * class its one-hour call-rate value.
 */
using UnityEngine;
using GameSparks.Core;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetSubscriptions : RequestBase<ResponseGetSubscriptions>
	{
		public RequestGetSubscriptions(Action<ResponseGetSubscriptions> callback, Action<ResponseGetSubscriptions> RCErrorHandler = null, Action<ResponseGetSubscriptions> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Shop_GetSubscriptions", callback, RequestBase<ResponseGetSubscriptions>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		/// <summary>
		/// Call takes no attribute parameter, so the request is always sent with an empty attribute
		/// array.
		/// </summary>
		public static RequestGetSubscriptions Call(Action<ResponseGetSubscriptions> callback, Action<ResponseGetSubscriptions> RCErrorHandler = null, Action<ResponseGetSubscriptions> GSErrorHandler = null)
		{
			return new RequestGetSubscriptions(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
