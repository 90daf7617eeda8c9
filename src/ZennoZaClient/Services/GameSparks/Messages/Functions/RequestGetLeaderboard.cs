/*
 * Fetches a leaderboard page for the signed-in user: it picks one of three GameSparks request
 * types from the filter and wraps each reply in a ResponseGetLeaderboard. The constructor does all
 * the work. It checks for a user, stores the handlers, builds a cache key from every filter field,
 * and then either answers from cache at once or sends the request. Each request type has a success
 * handler and a failure handler. Success goes to the base class's _OnResponse, and failure goes to
 * the GS error handler when there is a wrapped response, otherwise to a logged warning.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetLeaderboard : RequestBase<ResponseGetLeaderboard>
    {
        /// <summary>
        /// Cache window passed to TryGetFromCache for this request, used in place of the hourly
        /// constant that the other requests here use.
        /// </summary>
        public const float CallRateS = 600; 

        public RequestGetLeaderboard(System.Action<ResponseGetLeaderboard> callback, LeaderboardFilter filter,
            System.Action<ResponseGetLeaderboard> RCErrorHandler = null, System.Action<ResponseGetLeaderboard> GSErrorHandler = null,
            params GameSparksAttribute[] attributes)
        {
            // Without a platform or user id nothing is sent and the callback never runs. The
            // failure handler gets null, and because m_GSErrorHandler is not assigned yet, it only
            // logs a warning.
            if (GS.GSPlatform == null || string.IsNullOrEmpty(GS.GSPlatform.UserId))
            {

                if (filter.aroundMe) OnAroundMeLeaderboardFailed(null);
                else OnLeaderboardFailed(null);
                return;
            }
            m_shouldCheckRCErrors = false;
            m_callback = callback;
            m_GSErrorHandler = GSErrorHandler;
            m_RCErrorHandler = RCErrorHandler;
            m_callRateS = CallRateS;

            if (filter.aroundMe) filter.offset = 0; // can't pass an offset with friendsId for aroundMe
            
            string shortCode = filter.ShortCode;
            // The key holds every filter value plus the user id, so a cached reply is reused only
            // for an identical query by the same user. Offset is set to zero above for aroundMe
            // before the key is built. A null friends list leaves the last segment empty.
            m_eventKey = string.Format("LDR_{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}_{9}_{10}", shortCode,
                filter.partition, filter.entryCount, filter.includeFirst, filter.includeLast,
                filter.searchedId, filter.offset, GS.GSPlatform.UserId, filter.aroundMe, filter.teamId,
                filter.friends != null ? string.Join(",", filter.friends.ToArray()) : "");
            ResponseGetLeaderboard get;
            // On a cache hit the callback runs synchronously with the cached response, and no
            // network request is made.
            if (TryGetFromCache(m_eventKey, m_callRateS, out get))
            {
                m_callback.Invoke(get);
                return;
            }


            List<string> friendIds = filter.friends != null ? filter.friends : new List<string>();
            // searchedId is requested as one more friend id, which turns the later data and
            // around-me requests into social ones.
            if (!string.IsNullOrEmpty(filter.searchedId)) friendIds.Add(filter.searchedId);
            // This check comes before aroundMe, so the friends partition wins even when aroundMe
            // is set. This branch sends no friend ids, no team id and no offset.
            if (filter.partition == LeaderboardPartition.friends)
            {
                // friend partition goes through a LogEventRequest
                LogEventRequest logeventRequest = new LogEventRequest()
                    .SetEventKey("LDB_FriendsAroundMeLeaderboardRequest")
                    .SetEventAttribute("leaderboardShortCode", shortCode)
                    .SetEventAttribute("entryCount", filter.entryCount)
                    .SetEventAttribute("includeFirst", filter.includeFirst)
                    .SetEventAttribute("includeLast", filter.includeLast);
                logeventRequest.Send(OnFriendsAroundMeLeaderboardSuccess, OnFriendsAroundMeLeaderboardFailed);
            }
            else if (filter.aroundMe)
            {
                AroundMeLeaderboardRequest request = new AroundMeLeaderboardRequest()
                    .SetLeaderboardShortCode(shortCode)
                    .SetEntryCount(filter.entryCount)
                    .SetIncludeFirst(filter.includeFirst)
                    .SetIncludeLast(filter.includeLast);
                // Explicit friend ids take precedence over the team partition. With neither, a
                // plain around-me request is sent. No offset is set on this request type.
                if (friendIds.Count > 0)
                {
                    request.SetFriendIds(friendIds);
                    request.SetSocial(true);
                }
                else if (filter.partition == LeaderboardPartition.team)
                {
                    request.SetTeamIds(new List<string> { filter.teamId });
                    request.SetSocial(true);
                }
                request.Send(OnAroundMeLeaderboardSuccess, OnAroundMeLeaderboardFailed);
            }
            else
            {
                LeaderboardDataRequest request = new LeaderboardDataRequest()
                    .SetLeaderboardShortCode(shortCode)
                    .SetEntryCount(filter.entryCount)
                    .SetIncludeFirst(filter.includeFirst)
                    .SetIncludeLast(filter.includeLast)
                    .SetOffset(filter.offset);
                if (friendIds.Count > 0)
                {
                    request.SetFriendIds(friendIds);
                    request.SetSocial(true);
                }
                else if (filter.partition == LeaderboardPartition.team)
                {
                    request.SetTeamIds(new List<string> { filter.teamId });
                    request.SetSocial(true);
                }
                request.Send(OnLeaderboardSuccess, OnLeaderboardFailed);
            }

        }

        public static RequestGetLeaderboard Call(System.Action<ResponseGetLeaderboard> callback, LeaderboardFilter filter,
            System.Action<ResponseGetLeaderboard> RCErrorHandler = null, System.Action<ResponseGetLeaderboard> GSErrorHandler = null)
        {
            RequestGetLeaderboard request = new RequestGetLeaderboard(callback, filter, RCErrorHandler, GSErrorHandler);

            return request;
        }

        private void OnFriendsAroundMeLeaderboardSuccess(LogEventResponse response)
        {
            ResponseGetLeaderboard getLeaderboard = new ResponseGetLeaderboard().FromLogEventResponse(response);

            _OnResponse(getLeaderboard);
        }
        private void OnFriendsAroundMeLeaderboardFailed(LogEventResponse response)
        {
            // The failed response is not converted, so the GS error handler receives an empty
            // ResponseGetLeaderboard instead of the server's data.
            ResponseGetLeaderboard getLeaderboard = new ResponseGetLeaderboard() ;
            if (m_GSErrorHandler != null && getLeaderboard != null) m_GSErrorHandler(getLeaderboard);
            else Debug.LogWarning("OnFriendsAroundMeLeaderboardFailed: " + response.JSONString);
        }

        private void OnAroundMeLeaderboardSuccess(AroundMeLeaderboardResponse response)
        {
            // A null response is treated as a failure rather than passed on.
            if(response == null) { OnAroundMeLeaderboardFailed(null); return; }
            ResponseGetLeaderboard getLeaderboard = new ResponseGetLeaderboard().FromAroundMeDataLeaderBoard(response);
            _OnResponse(getLeaderboard);
        }
        private void OnAroundMeLeaderboardFailed(AroundMeLeaderboardResponse response)
        {
            // With a null response there is nothing to wrap, so the warning is logged even when a
            // GS error handler is set.
            ResponseGetLeaderboard getLeaderboard = response != null ? new ResponseGetLeaderboard().FromAroundMeDataLeaderBoard(response) : null;
            if (m_GSErrorHandler != null && getLeaderboard != null) m_GSErrorHandler(getLeaderboard);
            else Debug.LogWarningFormat("AroundMeLeaderboardFailed: {0}", response != null ? response.JSONString : "null");
        }

        private void OnLeaderboardSuccess(LeaderboardDataResponse response)
        {
            if (response == null) { OnLeaderboardFailed(null); return; }
            ResponseGetLeaderboard getLeaderboard = new ResponseGetLeaderboard().FromDataLeaderBoard(response);
            _OnResponse(getLeaderboard);
        }
        private void OnLeaderboardFailed(LeaderboardDataResponse response)
        {
            // Same rule as the around-me failure path: only a non-null response reaches
            // m_GSErrorHandler.
            ResponseGetLeaderboard getLeaderboard = response != null ? new ResponseGetLeaderboard().FromDataLeaderBoard(response) : null;
            if (m_GSErrorHandler != null && getLeaderboard != null) m_GSErrorHandler(getLeaderboard);
            else Debug.LogWarningFormat("LeaderboardFailed: {0}", response != null ? response.JSONString : "null");
        }
    }
}
