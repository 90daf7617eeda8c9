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
	/// Request to change the user's e-mail address.
	/// </summary>
	public class RequestChangeUserEmail : RequestBase<ResponseChangeUserEmail> 
	{
		public const float CallRateS = 120f; // 2 min
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestChangeUserEmail"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestChangeUserEmail( Action<ResponseChangeUserEmail> callback, Action<ResponseChangeUserEmail> RCErrorHandler = null, Action<ResponseChangeUserEmail> GSErrorHandler = null, params GameSparksAttribute[] attributes) : 
		base("User_ChangeEmail", callback, 60.0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}
		
		public static RequestChangeUserEmail Call(Action<ResponseChangeUserEmail> callback, string password, string newEmail, Action<ResponseChangeUserEmail> RCErrorHandler = null, Action<ResponseChangeUserEmail> GSErrorHandler = null)
		{
			return new RequestChangeUserEmail(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("password", password), new GameSparksAttribute("newEmail", newEmail));
		}
	}
}
