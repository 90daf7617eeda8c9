/*
 * Authenticates the device as a guest by sending a GameSparks DeviceAuthenticationRequest directly
 * instead of a log event. The implicit parameterless base constructor runs, so there is no network
 * check, no cache key and no caching.
 */
using System;
using GameSparks.Core;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using DataTypes;
using Services.GameSparks;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to authenticate a guest with the device id.
	/// </summary>
	public class RequestAuthenticateGuest : RequestBase<ResponseAuthenticateUserBasic> 
	{
		public const float CallRateS = 0f;

		//CONSTRUCTOR
		public RequestAuthenticateGuest( Action<ResponseAuthenticateUserBasic> callback, Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
		{
			// RC error checking is turned off when _OnRequestCallback deserializes this reply.
			m_shouldCheckRCErrors = false;
			m_callback = callback;
			m_GSErrorHandler = GSErrorHandler;
			m_RCErrorHandler = RCErrorHandler;
			DeviceAuthenticationRequest request = new DeviceAuthenticationRequest();
			// The request is sent with no fields set, and the reply comes back through the base
			// class's _OnRequestCallback.
			request.Send(_OnRequestCallback);
		}

		public static RequestAuthenticateGuest Call(Action<ResponseAuthenticateUserBasic> callback, Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
		{
			return new RequestAuthenticateGuest(callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
