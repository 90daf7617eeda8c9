/*
 * Mirrors the start-attempt request for Game_StopAttempt. Call sends raceId and legNum unchecked
 * as its only two attributes and forwards the callback and error handlers to the base request, so
 * the start and stop calls take the same race and leg pair.
 */
using System;

namespace Services.GameSparks {
    public class RequestStoptRecordAttempt : RequestBase<ResponseStopRecordAttempt> {
        public RequestStoptRecordAttempt(Action<ResponseStopRecordAttempt> callback, Action<ResponseStopRecordAttempt> RCErrorHandler = null, Action<ResponseStopRecordAttempt> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_StopAttempt", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        public static RequestStoptRecordAttempt Call(Action<ResponseStopRecordAttempt> callback, int raceId, int legNum, Action<ResponseStopRecordAttempt> RCErrorHandler = null, Action<ResponseStopRecordAttempt> GSErrorHandler = null) {
            return new RequestStoptRecordAttempt(callback, RCErrorHandler, GSErrorHandler, 
                new GameSparksAttribute("race_id", raceId),
                new GameSparksAttribute("leg_num", legNum)
                );
        }
    }
}
