/*
 * Changes the display name and/or the password through a GameSparks ChangeUserDetailsRequest,
 * which is built from the attributes and sent from the constructor. The parameterless base
 * constructor applies, so there is no network check and no caching, and RC error checking is off
 * for the reply.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	/// <summary>
	/// Request to change the user's display name or password.
	/// </summary>
	public class RequestChangeUserDetails : RequestBase<ResponseChangeUserDetails> 
	{
		public const float CallRateS = 120f; // 2 min
		
		public RequestChangeUserDetails(Action<ResponseChangeUserDetails> callback, Action<ResponseChangeUserDetails> RCErrorHandler = null, Action<ResponseChangeUserDetails> GSErrorHandler = null, params GameSparksAttribute[] attributes)
		{
			m_shouldCheckRCErrors = false;
			m_callback = callback;
			m_GSErrorHandler = GSErrorHandler;
			m_RCErrorHandler = RCErrorHandler;
			ChangeUserDetailsRequest request = new ChangeUserDetailsRequest();
		
			int attributesCount = attributes != null ? attributes.Length : 0;
			for(int i = 0; i < attributesCount; ++i)
			{
				GameSparksAttribute attrib = attributes[i];
				// Keys must match exactly, case included, and any other attribute is ignored.
				// Values are sent as their ToString text, so Display_name with the value 42 sends
				// "42".
				if(attrib.Key == "Display_name"){
					request.SetDisplayName(attrib.Value.ToString());
				} else if(attrib.Key == "Old_password"){
					request.SetOldPassword(attrib.Value.ToString());
				} else if(attrib.Key == "New_password"){
					request.SetNewPassword(attrib.Value.ToString());
				}
			}
		
			request.Send(_OnRequestCallback);
		}
		
		/// <summary>
		/// Attributes are forwarded unchanged. With none, the request is sent with no fields set.
		/// </summary>
		public static RequestChangeUserDetails Call(Action<ResponseChangeUserDetails> callback, Action<ResponseChangeUserDetails> RCErrorHandler = null, Action<ResponseChangeUserDetails> GSErrorHandler = null, params GameSparksAttribute[] attributes)
		{
			return new RequestChangeUserDetails(callback, RCErrorHandler, GSErrorHandler, attributes);
		}
	}
}
