/*
 * Updates team settings through the "Team_Update" event. Every field is sent on each call, with
 * null for any field left out.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestModifyTeam : RequestBase<ResponseModifyTeam>
	{
		public RequestModifyTeam(Action<ResponseModifyTeam> callback, Action<ResponseModifyTeam> RCErrorHandler = null, Action<ResponseModifyTeam> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Team_Update", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestModifyTeam Call(Action<ResponseModifyTeam> callback, string name = null, string desc = null, string emblemTag = null, TeamAccessType? type = null, string accessKey = null, string country = null, int vsrLevel = 0, Action<ResponseModifyTeam> RCErrorHandler = null, Action<ResponseModifyTeam> GSErrorHandler = null)
		{
			// The type maps TeamAccessType.Restricted to "private" and any other value to
			// "public". A missing type, or a vsrLevel of 0 or below, becomes a null string
			// attribute: vsrLevel 3 sends 3, while 0 sends null. emblemTag is sent as badge_id and
			// accessKey as password.
			return new RequestModifyTeam(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("name", name), new GameSparksAttribute("desc", desc), new GameSparksAttribute("badge_id", emblemTag), type.HasValue ? new GameSparksAttribute("type", (type.Value == TeamAccessType.Restricted ? "private" : "public")) : new GameSparksAttribute("type", (string)null), new GameSparksAttribute("password", accessKey), new GameSparksAttribute("country", country), vsrLevel > 0 ? new GameSparksAttribute("vsrLevel", vsrLevel) : new GameSparksAttribute("vsrLevel", (string)null));
		}
	}
}
