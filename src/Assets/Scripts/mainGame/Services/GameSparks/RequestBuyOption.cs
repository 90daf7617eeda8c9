/*
 * Builds a Game_BuyOption request for the GameSparks service. Call packs the race id, leg number
 * and boat option into attributes, appends any extra attributes the caller supplies, and passes
 * them to the base request together with the callback and the error handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Services.GameSparks;

namespace Services.GameSparks
{
	public class RequestBuyOption : RequestBase<ResponseBuyOption>
	{
		public RequestBuyOption(Action<ResponseBuyOption> callback, Action<ResponseBuyOption> RCErrorHandler = null, Action<ResponseBuyOption> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Game_BuyOption", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestBuyOption Call(Action<ResponseBuyOption> callback, 
											int raceId, int legNum, BoatOptionType optionId, 
											Action<ResponseBuyOption> RCErrorHandler = null, Action<ResponseBuyOption> GSErrorHandler = null, params GameSparksAttribute[] attributes)
		{
			List<GameSparksAttribute> listAttributes = new List<GameSparksAttribute>()
			{
				new GameSparksAttribute("raceId", raceId),
				new GameSparksAttribute("legNum", legNum),
				new GameSparksAttribute("optionId", optionId.ToString()),
			};

			foreach (var attribute in attributes)
			{
				listAttributes.Add(attribute);
			}

			return new RequestBuyOption(callback, RCErrorHandler, GSErrorHandler, listAttributes.ToArray());
		}
	}
}
