/*
 * Builds a "Social_InviteToLeg" request that names a target user, a race and a leg. Call packs
 * those three values into attributes and hands them, with the handlers, to the base constructor.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
	public class RequestInviteToLeg : RequestBase<ResponseInviteToLeg>
	{
		public RequestInviteToLeg(Action<ResponseInviteToLeg> callback, Action<ResponseInviteToLeg> RCErrorHandler = null,
		                          Action<ResponseInviteToLeg> GSErrorHandler = null, params GameSparksAttribute[] attributes)
				: base("Social_InviteToLeg", callback, RequestBase<ResponseInviteToLeg>.CallRateTwoS, RCErrorHandler, GSErrorHandler, attributes) {}

		public static RequestInviteToLeg Call(Action<ResponseInviteToLeg> callback, string userId, int raceId, int legNum,
		                                      Action<ResponseInviteToLeg> RCErrorHandler = null, Action<ResponseInviteToLeg> GSErrorHandler = null)
		{
			// The attribute keys are camelCase (userId, raceId, legNum) and must match what the
			// event reads. For example, userId "u1", raceId 7 and legNum 2 become three
			// attributes.
			return new RequestInviteToLeg(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("userId", userId), new GameSparksAttribute("raceId", raceId), new GameSparksAttribute("legNum", legNum));
		}
	}
}
