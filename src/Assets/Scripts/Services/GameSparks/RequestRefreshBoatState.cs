/*
 * Requests "Game_RefreshBoatState" for a race and leg and tags the response with a stack-trace
 * string supplied by the caller. The string is stored at construction. In _CallCallback it is
 * written onto the deserialized response, before the base delivers that response to the callback.
 * The callback therefore sees the same string that Call received.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
	public class RequestRefreshBoatState : RequestBase<ResponseRefreshBoatState>
	{
		/// <summary>
		/// Passed to the base as the rate argument; it is public and const so callers can read it.
		/// </summary>
		public const float CallRateS = 5f;

		/// <summary>
		/// Holds the caller's string until the response arrives; it is set once in the constructor.
		/// </summary>
		private string m_stackTrace;

		public RequestRefreshBoatState(string stackTrace, Action<ResponseRefreshBoatState> callback, Action<ResponseRefreshBoatState> RCErrorHandler = null, Action<ResponseRefreshBoatState> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_RefreshBoatState", callback, CallRateS, RCErrorHandler, GSErrorHandler, attributes)
		{
			m_stackTrace = stackTrace;
		}
		
		public static RequestRefreshBoatState Call(string stackTrace, Action<ResponseRefreshBoatState> callback, 
		                                           int raceId, int legNum = 1, bool shouldForce = true, 
		                                           Action<ResponseRefreshBoatState> RCErrorHandler = null, Action<ResponseRefreshBoatState> GSErrorHandler = null)
		{
			// With shouldForce (the default) a third attribute, force=1, is added; with false only
			// race_id and leg_num go out. For example, Call(t, cb, 4) sends race_id 4, leg_num 1
			// and force 1.
			if (shouldForce)
			{
				return new RequestRefreshBoatState(stackTrace, callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", raceId), new GameSparksAttribute("leg_num", legNum), new GameSparksAttribute("force", 1));
			}
			else
			{
				return new RequestRefreshBoatState(stackTrace, callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", raceId), new GameSparksAttribute("leg_num", legNum));
			}
		}

		protected override void _CallCallback(ResponseRefreshBoatState deserializedResponse)
		{
			// A null response skips the stack-trace stamp but is still passed on to the base
			// callback.
			if (deserializedResponse != null)
			{
				deserializedResponse.StackTrace = m_stackTrace;
			}

			base._CallCallback(deserializedResponse);
		}
	}
}
