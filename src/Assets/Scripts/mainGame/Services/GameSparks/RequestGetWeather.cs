/*
 * Requests weather for a coordinate through the "Game_GetWeather" event, passing the base its
 * one-hour rate constant.
 */
using UnityEngine;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetWeather : RequestBase<ResponseGetWeather>
	{
		public RequestGetWeather(Action<ResponseGetWeather> callback, Action<ResponseGetWeather> RCErrorHandler = null, Action<ResponseGetWeather> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_GetWeather", callback, RequestBase<ResponseGetWeather>.CallRateOneHourS, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetWeather Call(Action<ResponseGetWeather> callback, float latitude = 0, float longitude = 0,
											 Action<ResponseGetWeather> RCErrorHandler = null, Action<ResponseGetWeather> GSErrorHandler = null)
		{
			// Latitude and longitude go out as lat and lon. Both default to 0, so leaving them out
			// still sends a 0,0 coordinate rather than omitting the position.
			return new RequestGetWeather(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("lat", latitude), new GameSparksAttribute("lon", longitude));
		}
	}
}
