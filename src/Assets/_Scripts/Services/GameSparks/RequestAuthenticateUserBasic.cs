/*
 * Signs a user in by sending a GameSparks AuthenticationRequest directly instead of a log event.
 * The parameterless base constructor applies, so there is no network check and no response
 * caching.
 */
using System;
using GameSparks.Core;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using DataTypes;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to authenticate a user with user name and password.
	/// </summary>
	public class RequestAuthenticateUserBasic : RequestBase<ResponseAuthenticateUserBasic> 
	{
		public const float CallRateS = 0f;

		public RequestAuthenticateUserBasic( Action<ResponseAuthenticateUserBasic> callback, string email, string password, Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
		{
			// RC error checking is off when _OnRequestCallback deserializes this reply.
			m_shouldCheckRCErrors = false;
			m_callback = callback;
			m_GSErrorHandler = GSErrorHandler;
			m_RCErrorHandler = RCErrorHandler;
			AuthenticationRequest request = new AuthenticationRequest();
			// The email argument is sent as the GameSparks user name.
			request.SetUserName(email);
			request.SetPassword(password);
			request.Send(_OnRequestCallback);
		}

		public static RequestAuthenticateUserBasic Call(Action<ResponseAuthenticateUserBasic> callback, string email, string password, Action<ResponseAuthenticateUserBasic> RCErrorHandler = null, Action<ResponseAuthenticateUserBasic> GSErrorHandler = null)
		{
			// The request is sent inside the constructor, so the returned instance only holds the
			// callbacks until the reply arrives.
			return new RequestAuthenticateUserBasic(callback, email, password, RCErrorHandler, GSErrorHandler);
		}
	}
}
