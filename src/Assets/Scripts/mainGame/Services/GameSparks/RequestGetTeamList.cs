/*
 * Searches teams through the "Team_GetList" event, turning a TeamSearchQueryData into the
 * attributes query, sort, page_number and filter.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class RequestGetTeamList : RequestBase<ResponseGetTeamList>
	{
		public static float CallRateS = 1;

		/// <summary>
		/// The base argument reads CallRateS before the constructor body runs. A value assigned to
		/// it elsewhere therefore applies to this one request and is then reset to 1 for later
		/// ones.
		/// </summary>
		public RequestGetTeamList(Action<ResponseGetTeamList> callback, Action<ResponseGetTeamList> RCErrorHandler = null, Action<ResponseGetTeamList> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Team_GetList", callback, RequestGetTeamList.CallRateS, RCErrorHandler, GSErrorHandler, attributes)
		{
			RequestGetTeamList.CallRateS = 1;
		}

		public static RequestGetTeamList Call(Action<ResponseGetTeamList> callback, TeamSearchQueryData queryData, Action<ResponseGetTeamList> RCErrorHandler = null, Action<ResponseGetTeamList> GSErrorHandler = null)
		{
			// The four members of queryData are read directly, with no null check on queryData.
			return new RequestGetTeamList(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("query", queryData.Query), new GameSparksAttribute("sort", queryData.Sort), new GameSparksAttribute("page_number", queryData.PageNumber), new GameSparksAttribute("filter", queryData.Filter));
		}
	}
}
