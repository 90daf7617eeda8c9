/*
 * Typed wrappers for two GameSparks log-event requests. Each names its server event key and hands
 * its callback, its two error handlers and its attributes to RequestBase. The static Call helpers
 * turn plain arguments into the attribute array, so callers need not build GameSparksAttribute
 * values themselves.
 */
using System;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestAddPartnerCode : RequestBase<ResponseAddPartnerCode>
    {
        /// <summary>
        /// Only forwards to RequestBase with the event key and a fixed 0.0f third argument; the
        /// attributes given decide what is sent.
        /// </summary>
        public RequestAddPartnerCode(Action<ResponseAddPartnerCode> callback, Action<ResponseAddPartnerCode> RCErrorHandler = null, Action<ResponseAddPartnerCode> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_AddPartnerCode", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// Sends the race, the leg and the code as "race_id", "leg_num" and "partner_code", with
        /// the server's reply handed to callback.
        /// </summary>
        public static RequestAddPartnerCode Call(Action<ResponseAddPartnerCode> callback, int race_id, int leg_num, string partner_code, Action<ResponseAddPartnerCode> RCErrorHandler = null, Action<ResponseAddPartnerCode> GSErrorHandler = null)
        {
            return new RequestAddPartnerCode(
                callback: callback, 
                RCErrorHandler: RCErrorHandler, 
                GSErrorHandler: GSErrorHandler,
                attributes: new GameSparksAttribute[] {
                    new GameSparksAttribute("race_id", race_id), 
                    new GameSparksAttribute("leg_num", leg_num), 
                    new GameSparksAttribute("partner_code", partner_code) 
                }
            );
        }
    }

    public class RequestAdminLogForUser : RequestBase<ResponseAdminLogForUser>
    {
        public RequestAdminLogForUser(Action<ResponseAdminLogForUser> callback, Action<ResponseAdminLogForUser> RCErrorHandler = null, Action<ResponseAdminLogForUser> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Admin_LogForUser", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// Uses the same event key and attribute names as the warning sent inline by the boat-state
        /// push handler. msg is prefixed with race, leg and platform: raceId 5 and legNum 2 on
        /// Android give "leg: 5 / 2 , platform: Android. Msg: " followed by the original text.
        /// </summary>
        public static RequestAdminLogForUser Call(Action<ResponseAdminLogForUser> callback, string source, string level = "info", string msg = "", int raceId = 0, int legNum = 1, Action<ResponseAdminLogForUser> RCErrorHandler = null, Action<ResponseAdminLogForUser> GSErrorHandler = null)
        {
            msg = string.Format("leg: {0} / {1} , platform: {2}. Msg: {3}", raceId, legNum, Application.platform, msg);
            return new RequestAdminLogForUser(callback: callback, RCErrorHandler: RCErrorHandler, GSErrorHandler: GSErrorHandler, attributes: new GameSparksAttribute[] { new GameSparksAttribute("source", source), new GameSparksAttribute("msg", msg), new GameSparksAttribute("level", level) });
        }
    }
}
