/*
 * Sends the User_CancelSignIn log event with no attributes and no caching.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Passes false for shouldDisplayRCErrorLog, so an RC error is not shown through
	/// ErrorLogDisplayer but still reaches the RC handler if one is given.
	/// </summary>
	public class RequestCancelSignup : RequestBase<ResponseCancelSignUp> 
	{
		//CONSTRUCTOR
		public RequestCancelSignup (Action<ResponseCancelSignUp> callback, Action<ResponseCancelSignUp> RCErrorHandler = null, Action<ResponseCancelSignUp> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base ("User_CancelSignIn", callback, 0f, RCErrorHandler, GSErrorHandler, false, attributes)
		{
		}
		
		public static RequestCancelSignup Call (Action<ResponseCancelSignUp> callback, Action<ResponseCancelSignUp> RCErrorHandler = null, Action<ResponseCancelSignUp> GSErrorHandler = null)
		{
			return new RequestCancelSignup (callback, RCErrorHandler, GSErrorHandler);
		}
	}
}
