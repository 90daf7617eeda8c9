/*
 * Wraps the "User_NotificationsValidateCode" event. Call takes the code plus optional handlers and
 * returns the constructed request.
 */
using GameSparks.Api.Requests;
using GameSparks.Core;
using System;

namespace Services.GameSparks
{
	public class RequestNotificationsValidateCode : RequestBase<ResponseNotificationsValidateCode>
    {
	    /// <summary>
	    /// 0F is the float rate argument, the same value written as plain 0 in other requests.
	    /// </summary>
	    public RequestNotificationsValidateCode(Action<ResponseNotificationsValidateCode> callback, Action<ResponseNotificationsValidateCode> RCErrorHandler = null, Action<ResponseNotificationsValidateCode> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_NotificationsValidateCode", callback, 0F, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

        public static RequestNotificationsValidateCode Call(Action<ResponseNotificationsValidateCode> callback, string code, Action<ResponseNotificationsValidateCode> RCErrorHandler = null, Action<ResponseNotificationsValidateCode> GSErrorHandler = null)
        {
            // The code is forwarded as given under the key "code", with no check for null or
            // empty.
            return new RequestNotificationsValidateCode(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("code", code));
        }
    }
}
