/*
 * Builds a "Game_GetFleet" request that asks for the boats of one race leg, chosen by filter
 * categories and optional boat ids. Call turns the filter enums into strings and falls back to a
 * shared default filter. It then passes everything as attributes to the constructor, which gives
 * the base a rate value of 0.
 */
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetFleet : RequestBase<ResponseGetOpponents>
    {
        public RequestGetFleet(System.Action<ResponseGetOpponents> callback, System.Action<ResponseGetOpponents> RCErrorHandler = null, System.Action<ResponseGetOpponents> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_GetFleet", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// This list is shared by every call and is used whenever the caller's filter is null or
        /// empty. Call only reads it, so the default stays as opponents, followed and team.
        /// </summary>
        private static List<FleetFilter> defaultFilter = new List<FleetFilter>{
            FleetFilter.opponents,
            FleetFilter.followed,
            FleetFilter.team
        };

        public static RequestGetFleet Call(System.Action<ResponseGetOpponents> callback, int raceId, int legNum, List<string> boatIds, List<FleetFilter> filter, System.Action<ResponseGetOpponents> RCErrorHandler = null, System.Action<ResponseGetOpponents> GSErrorHandler = null)
        {
            if (filter == null || filter.Count == 0) filter = defaultFilter;
            List<string> filterList = new List<string>();
            // Each enum value is sent by its name, so the default filter becomes the strings
            // "opponents", "followed" and "team" in that order.
            for (int i = 0; i < filter.Count; i++)
            {
                filterList.Add(filter[i].ToString());
            }
               
            // The boatIds list is passed on unchanged, including when it is null. The keys are
            // camelCase, unlike the snake_case keys used by most sibling requests.
            RequestGetFleet request = new RequestGetFleet(callback, RCErrorHandler, GSErrorHandler, 
                new GameSparksAttribute("raceId", raceId),
                new GameSparksAttribute("filter", filterList),
                new GameSparksAttribute("legNum", legNum),
                new GameSparksAttribute("boatIds", boatIds));
            return request;
        }

    }
}
