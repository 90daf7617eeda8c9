/*
 * Wraps the "User_GetInfos" event, which carries no attributes. The static Call is a shorthand for
 * the constructor and returns the new request object.
 */
using UnityEngine;
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestGetUserInfos : RequestBase<ResponseGetUserInfos>
	{
		/// <summary>
		/// Passes 1 as the base's rate argument, the slot that other requests fill with named
		/// CallRate constants, and forwards any attributes unchanged.
		/// </summary>
		public RequestGetUserInfos(Action<ResponseGetUserInfos> callback, Action<ResponseGetUserInfos> RCErrorHandler = null, Action<ResponseGetUserInfos> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_GetInfos", callback, 1, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestGetUserInfos Call(Action<ResponseGetUserInfos> callback, Action<ResponseGetUserInfos> RCErrorHandler = null, Action<ResponseGetUserInfos> GSErrorHandler = null)
		{
			return new RequestGetUserInfos(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
