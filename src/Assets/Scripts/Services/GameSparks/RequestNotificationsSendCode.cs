/*
 * Wraps the "User_NotificationsSendCode" event with one attribute naming the platform. Call is the
 * entry point and returns the request built from the caller's callback and optional handlers.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
	public class RequestNotificationsSendCode : RequestBase<ResponseNotificationsSendCode>
    {
	    public RequestNotificationsSendCode(Action<ResponseNotificationsSendCode> callback, Action<ResponseNotificationsSendCode> RCErrorHandler = null,
	                                        Action<ResponseNotificationsSendCode> GSErrorHandler = null, params GameSparksAttribute[] attributes)
			    : base("User_NotificationsSendCode", callback, 0, RCErrorHandler, GSErrorHandler, attributes) {}

        public static RequestNotificationsSendCode Call(Action<ResponseNotificationsSendCode> callback, string platform,
                                                        Action<ResponseNotificationsSendCode> RCErrorHandler = null, Action<ResponseNotificationsSendCode> GSErrorHandler = null)
        {
            // The platform parameter goes out under the key "system", not "platform", so renaming
            // the parameter must leave the key unchanged.
            return new RequestNotificationsSendCode(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("system", platform));
        }
    }
}
