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
	/// Request to authenticate a user.
	/// </summary>
	public class RequestAuthenticateUser : RequestBase<ResponseAuthenticateUser> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestAuthenticateUser"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestAuthenticateUser( Action<ResponseAuthenticateUser> callback, Action<ResponseAuthenticateUser> RCErrorHandler = null, Action<ResponseAuthenticateUser> GSErrorHandler = null, params GameSparksAttribute[] attributes) : 
		base("User_SignIn", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestAuthenticateUser Call(Action<ResponseAuthenticateUser> callback, string email, string password, Action<ResponseAuthenticateUser> RCErrorHandler = null, Action<ResponseAuthenticateUser> GSErrorHandler = null)
		{
			return new RequestAuthenticateUser(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("email", email), new GameSparksAttribute("password", password));
		}
	}
}
