/*
 * Sends a batch of boat actions through the "Game_AddBoatAction" event. Call checks a prebuilt
 * GSRequestData in this order: not null, then race_id, leg_num, ts, and a non-empty actions list.
 * On the first failure it logs a coloured error and returns null instead of a request. Valid data
 * is re-packed into four attributes.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestSendBoatAction : RequestBase<ResponseSendBoatAction>
	{
		public RequestSendBoatAction(Action<ResponseSendBoatAction> callback, Action<ResponseSendBoatAction> RCErrorHandler = null, Action<ResponseSendBoatAction> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_AddBoatAction", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestSendBoatAction Call(Action<ResponseSendBoatAction> callback, GSRequestData actionsData, Action<ResponseSendBoatAction> RCErrorHandler = null, Action<ResponseSendBoatAction> GSErrorHandler = null)
		{
			if (actionsData == null)
			{
				Debug.LogError("[RequestSendBoatAction][Call] actionsData is null".ColorTo("ff4000ff"));
				return null;
			}

			// GetInt returns null when it finds no int under the key, so a missing race_id or
			// leg_num ends the call here.
			int? raceId = actionsData.GetInt("race_id");
			if (!raceId.HasValue)
			{
				Debug.LogError("[RequestSendBoatAction][Call] race id is not set".ColorTo("ff4000ff"));
				return null;
			}

			int? legNum = actionsData.GetInt("leg_num");
			if (!legNum.HasValue)
			{
				Debug.LogError("[RequestSendBoatAction][Call] leg num is not set".ColorTo("ff4000ff"));
				return null;
			}

			// ts is read as a long; if it is missing, the call stops before the actions are
			// checked.
			long? ts = actionsData.GetLong("ts");
			if (!ts.HasValue)
			{
				Debug.LogError("[RequestSendBoatAction][Call] timestamp is not set".ColorTo("ff4000ff"));
				return null;
			}

			// The as cast yields null if actions is stored as any other type, and that case is
			// treated the same as an empty list.
			List<GSData> listActions = actionsData.BaseData["actions"] as List<GSData>;
			if (listActions == null || listActions.Count == 0)
			{
				Debug.LogError("[RequestSendBoatAction][Call] no actions to send".ColorTo("ff4000ff"));
				return null;
			}

			// Only these four values are forwarded; any other keys in actionsData are not sent.
			return new RequestSendBoatAction(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("race_id", raceId.Value), new GameSparksAttribute("leg_num", legNum.Value), new GameSparksAttribute("ts", ts.Value), new GameSparksAttribute("actions", listActions));
		}
	}
}
