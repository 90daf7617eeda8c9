/*
 * Builds a Social_FollowUser request after checking its inputs. When user_id is null or empty, or
 * follow is not exactly yes, no or block, it logs an error and returns null instead of a request.
 */
using System;
using UnityEngine;

namespace Services.GameSparks {
    public class RequestSocialFollowUser : RequestBase<ResponseSocialFollowUser> {
        public RequestSocialFollowUser(Action<ResponseSocialFollowUser> callback, Action<ResponseSocialFollowUser> RCErrorHandler = null, Action<ResponseSocialFollowUser> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Social_FollowUser", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        public static RequestSocialFollowUser Call(Action<ResponseSocialFollowUser> callback, string user_id, string follow, int race_id, int leg_num, Action<ResponseSocialFollowUser> RCErrorHandler = null, Action<ResponseSocialFollowUser> GSErrorHandler = null) {
            if ((user_id == null) || (user_id == string.Empty)) {
                // No callback runs on this path; the caller only sees the null return.
                Debug.LogError ("[RequestSocialFollowUser][Call] user_id is null or empty".ColorTo ("ff4000ff"));
                return null;
            }

            // The comparison is case sensitive, so values such as Yes or NO are rejected.
            if ((follow == null) || ((follow != "yes") && (follow != "no") && (follow != "block"))) {
                Debug.LogError ("[RequestSocialFollowUser][Call] follow is null or not a valid value".ColorTo ("ff4000ff"));
                return null;
            }

            // Race and leg are sent only when both are nonzero: race_id 12 with leg_num 0 sends
            // just user_id and follow.
            if ((race_id != 0) && (leg_num != 0)) {
                return new RequestSocialFollowUser (callback, RCErrorHandler, GSErrorHandler,
                    new GameSparksAttribute ("user_id", user_id),
                    new GameSparksAttribute ("follow", follow),
                    new GameSparksAttribute ("race_id", race_id),
                    new GameSparksAttribute ("leg_num", leg_num));
            } else {
                return new RequestSocialFollowUser (callback, RCErrorHandler, GSErrorHandler,
                    new GameSparksAttribute ("user_id", user_id),
                    new GameSparksAttribute ("follow", follow));
            }

        }
    }
}
