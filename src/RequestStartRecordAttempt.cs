/*
 * Wraps a Game_StartAttempt request. Call passes raceId and legNum through as attributes without
 * any range check, so zero or negative values are sent as given, and the callback and both error
 * handlers go straight to the base request.
 */
using System;

namespace Services.GameSparks {
    public class RequestStartRecordAttempt : RequestBase<ResponseStartRecordAttempt> {
        public RequestStartRecordAttempt(Action<ResponseStartRecordAttempt> callback, Action<ResponseStartRecordAttempt> RCErrorHandler = null, Action<ResponseStartRecordAttempt> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_StartAttempt", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        public static RequestStartRecordAttempt Call(Action<ResponseStartRecordAttempt> callback, int raceId, int legNum, Action<ResponseStartRecordAttempt> RCErrorHandler = null, Action<ResponseStartRecordAttempt> GSErrorHandler = null) {
            return new RequestStartRecordAttempt(callback, RCErrorHandler, GSErrorHandler, 
                new GameSparksAttribute("race_id", raceId),
                new GameSparksAttribute("leg_num", legNum)
                );
        }
    }
}
