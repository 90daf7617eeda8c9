/*
 * Fetches news messages for a language through the "Social_getVRmsg" event, passing 60 as the rate
 * argument.
 */
using UnityEngine;
using System;
using GameSparks.Api.Requests;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestNewsGetList : RequestBase<ResponseNewsGetList>
	{
		public RequestNewsGetList(Action<ResponseNewsGetList> callback, Action<ResponseNewsGetList> RCErrorHandler = null, Action<ResponseNewsGetList> GSErrorHandler = null, params GameSparksAttribute[] attributes)
			: base("Social_getVRmsg", callback, 60, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestNewsGetList Call(Action<ResponseNewsGetList> callback, string lang, Action<ResponseNewsGetList> RCErrorHandler = null, Action<ResponseNewsGetList> GSErrorHandler = null)
		{
			// A null or empty lang logs an error and returns null, so callers must check the
			// result. Otherwise lang is upper-cased; for example, "fr" becomes "FR".
			if (lang == null || lang == string.Empty)
			{
				Debug.LogError("[RequestNewsGetList][Call] lang is null or empty".ColorTo("ff4000ff"));
				return null;
			}

			return new RequestNewsGetList(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("lang", lang.ToUpper()));
		}
	}
}
