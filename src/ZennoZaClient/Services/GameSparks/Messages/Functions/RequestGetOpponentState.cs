/*
 * Builds a "Game_GetOpponentState" request for one opponent in one race leg. The constructor gives
 * the base a rate value of 1 × 60 = 60, and Call packs the opponent id, race id and leg number as
 * camelCase attributes.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetOpponentState : RequestBase<ResponseGetOpponentState>
    {
        public RequestGetOpponentState(System.Action<ResponseGetOpponentState> callback, System.Action<ResponseGetOpponentState> RCErrorHandler = null, System.Action<ResponseGetOpponentState> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_GetOpponentState", callback, 1* 60, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetOpponentState Call(System.Action<ResponseGetOpponentState> callback,
            string opponentId, int raceId, int legNum,
            System.Action<ResponseGetOpponentState> RCErrorHandler = null,
            System.Action<ResponseGetOpponentState> GSErrorHandler = null)
        {
            // opponentId is a string and is passed unchecked, so null or empty values go through
            // as they are.
            RequestGetOpponentState request = new RequestGetOpponentState(callback,
                RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("opponentId", opponentId),
                new GameSparksAttribute("raceId", raceId),
                new GameSparksAttribute("legNum", legNum)
            );

            return request;
        }
    }
}
