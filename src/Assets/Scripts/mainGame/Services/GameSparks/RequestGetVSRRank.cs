/*
 * Wraps the "LDB_GetVSRRank" leaderboard event with no attributes, passing the base its one-hour
 * rate constant.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestGetVSRRank : RequestBase<ResponseGetVSRRank>
	{
		/// <summary>
		/// Public alias of RequestBase&lt;ResponseGetVSRRank&gt;.CallRateOneHourS, so callers can
		/// read the rate without naming the generic base.
		/// </summary>
		public const float CallRateS = RequestBase<ResponseGetVSRRank>.CallRateOneHourS;

		public RequestGetVSRRank(Action<ResponseGetVSRRank> callback, int numMax = 50, Action<ResponseGetVSRRank> RCErrorHandler = null, Action<ResponseGetVSRRank> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("LDB_GetVSRRank", callback, RequestGetVSRRank.CallRateS, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		/// <summary>
		/// Returns the request built from the callback and the optional handlers.
		/// </summary>
		public static RequestGetVSRRank Call(Action<ResponseGetVSRRank> callback, int numMax = 50, Action<ResponseGetVSRRank> RCErrorHandler = null, Action<ResponseGetVSRRank> GSErrorHandler = null)
		{
			return new RequestGetVSRRank(callback, numMax, RCErrorHandler, GSErrorHandler);
		}
	}
}
