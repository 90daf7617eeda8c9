/*
 * Sends server requests as GameSparks log events. The constructor builds the event and a cache key
 * from the name, the attributes and the player id. It then either answers at once, when there is
 * no network or a fresh cached response exists, or sends the event. Every answer flows through
 * _OnResponse, which routes errors to the handlers, updates the static cache, calls the callback
 * and then clears all callbacks.
 */
using GameSparks.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Services.VSR;

namespace Services.GameSparks
{
	public class RequestBase<T> where T : ResponseBase<T>, new()
	{	
		//static
		public const float CallRateTwoS = 2f;
		public const float CallRateOneHourS = 3600f;
		/// <summary>
		/// Shared cache of recent responses keyed by m_eventKey. Because it is static in a generic
		/// class, each response type T has its own dictionary.
		/// </summary>
		private static Dictionary<string, CachedResponse> CachedResponses = new Dictionary<string, CachedResponse>();
		
		//nested
		public class CachedResponse
		{
			public T Response;
			public long LastCallTimeStampS;
			
			public CachedResponse(T response, long callTimeStampS)
			{
				Response = response;
				LastCallTimeStampS = callTimeStampS;
			}
		}
		
		//member
		protected string m_eventName;
		/// <summary>
		/// Cache key, not the event name sent to the server. It stays null for subclasses that use
		/// the parameterless constructor, so their responses are never cached.
		/// </summary>
		protected string m_eventKey;
		protected float m_callRateS;
		protected Action<T> m_callback;
		protected Action<T> m_RCErrorHandler;
		protected Action<T> m_GSErrorHandler;
		protected string m_reponseJSONDictRoot = "scriptData";
		protected bool m_shouldCheckRCErrors = true;
		protected bool m_shouldShowErroLog = true;

		//CONSTRUCTOR
		public RequestBase()
		{
		}
		
		public RequestBase(string eventName, Action<T> callback, float callRateS = 0.0f, Action<T> RCErrorHandler = null, Action<T> GSErrorHandler = null, params GameSparksAttribute[] attributes) : 
				this(eventName, callback, callRateS, RCErrorHandler, GSErrorHandler, true, attributes)
		{
		}
		
		/// <summary>
		/// The request is answered or sent inside the constructor. On the no-network path or a
		/// cache hit, the callback runs before the caller gets the instance back.
		/// </summary>
		public RequestBase(string eventName, Action<T> callback, float callRateS = 0.0f, Action<T> RCErrorHandler = null, Action<T> GSErrorHandler = null,  bool shouldDisplayRCErrorLog = true, params GameSparksAttribute[] attributes)
		{
			DisconnectedScreen disconnectedScreen = Singleton<DisconnectedScreen>.Instance;
			if (disconnectedScreen != null)
			{
				// With no network the event is dropped and the callback receives null. m_eventKey
				// is still null at that point, so the cache is not touched.
				if (disconnectedScreen.IsNetworkIdle || disconnectedScreen.IsShown)
				{					
					Debug.LogErrorFormat("Event {0} not send because there's no network".ColorTo("ff4000ff"), eventName);
					m_callback = callback;
					_OnResponse(null);							
					return;
				}
			}

			m_eventName = eventName;
			m_shouldShowErroLog = shouldDisplayRCErrorLog;
			m_callback = callback;
			m_GSErrorHandler = GSErrorHandler;
			m_RCErrorHandler = RCErrorHandler;
			Game game = Game.Instance;
			// The player id comes from the GameSparks platform user id, falling back to the loaded
			// player details. Without one, m_callRateS is forced to 0, so nothing is cached.
			string playerId = GS.GSPlatform != null && !string.IsNullOrEmpty(GS.GSPlatform.UserId) ? GS.GSPlatform.UserId : null;
			if (playerId == null)
			{		 
				DataPlayerDetails playerDetails = (game != null) ? game.PlayerDetails : null;
				playerId = playerDetails != null && !string.IsNullOrEmpty(playerDetails.Id) ? playerDetails.Id : null;
			}
			this.m_callRateS = callRateS = playerId != null ? callRateS : 0.0f;

			// Setup event as function of id and attributes
			LogEventRequest request = new LogEventRequest().SetEventKey(eventName);
			string key = !string.IsNullOrEmpty(eventName) ? eventName : this.GetType().Name;
			int attributesNum = attributes != null ? attributes.Length : 0;
			for(int attribI = 0; attribI < attributesNum; ++attribI)
			{
				GameSparksAttribute attrib = attributes[attribI];			

				// Only attributes that SetEventAttribute reports as set extend the key. For
				// example, Game_CheckPartnerCode with values 12 and AB for player p1 gives
				// Game_CheckPartnerCode_12_AB_p1.
				if(attrib.SetEventAttribute(ref request))
				{
					key = string.Format("{0}_{1}", key, attrib.Value.ToString());
				}
			}

			if (playerId != null)
				key = string.Format("{0}_{1}", key, playerId);

			m_eventKey = key;

			// If we already tried this request in the last m_callRateS seconds, don't do a request
			T cachedResponse = null;
			if (TryGetFromCache(key, callRateS, out cachedResponse))
			{				
				_OnResponse(cachedResponse);
				return;
			}

			// Send request
			request.Send(_OnRequestCallback);
		}

		/// <summary>
		/// Returns a response only when callRateS is positive and the entry exists, is valid and is
		/// younger than callRateS seconds. Any entry that fails a check is removed.
		/// </summary>
		public bool TryGetFromCache(string eventKey, float callRateS, out T response)
		{
			if (callRateS <= 0.0f)
			{
				if (CachedResponses.ContainsKey(eventKey))
				{
					CachedResponses.Remove(eventKey);
				}
				response = null;
				return false;
			}

			//try to get from cache
			CachedResponse cachedResponse;
			if (string.IsNullOrEmpty(eventKey) || !CachedResponses.TryGetValue(eventKey, out cachedResponse))
			{
				response = null;
				return false;
			}
				
			//valid response?
			if (cachedResponse == null || (response = cachedResponse.Response) == null || !response.IsValid)
			{
				if ( CachedResponses.ContainsKey(eventKey))
				{
					CachedResponses.Remove(eventKey);
				}
				response = null;
				return false;
			}

			//is elapsed time enough?
			long now = TimeUtils.UnixTimeStampNowServer;
			// Example: with rate 60 and an entry cached at 1000, the entry is served at 1059; at
			// 1060 it is evicted and the request goes out.
			if ((now - cachedResponse.LastCallTimeStampS) >= callRateS)
			{
				if ( CachedResponses.ContainsKey(eventKey))
				{
					CachedResponses.Remove(eventKey);
				}
				response = null;
				return false;
			}
			
			return true;
		}

		//handlers
		protected virtual void _OnRequestCallback(GSTypedResponse response)
		{						
			_OnResponse(new T().WithJSONDictRoot(m_reponseJSONDictRoot).WithRCErrorsCheck(m_shouldCheckRCErrors).FromEventResponse(response));
		}

		
		/// <summary>
		/// Replies from the server, from the cache and from the no-network path all end here. A
		/// null reply skips the error routing and goes straight to the cache and callback steps.
		/// </summary>
		protected void _OnResponse(T deserializedResponse)
		{
			//handle gamesparks errors
			if (deserializedResponse != null)
			{
				// A GameSparks error with a handler ends processing here: the cache is not updated
				// and the main callback is not called. Without a handler, processing falls
				// through.
				if (deserializedResponse.HasGSErrors && m_GSErrorHandler != null)
				{
					m_GSErrorHandler(deserializedResponse);				
					_ClearCallbacks();
					return;
				}
				
				//handle errors
				if (deserializedResponse.HasRCError)
				{
					//local info message
					if (m_shouldShowErroLog && Singleton<ErrorLogDisplayer>.Instance != null)
					{
						Singleton<ErrorLogDisplayer>.Instance.Show(deserializedResponse.RCError.Message);
					}					
					
					//call error handler if has one
					if (m_RCErrorHandler != null)
					{
						// When an RC handler is given it replaces the main callback; otherwise
						// processing continues after the error has been shown.
						m_RCErrorHandler(deserializedResponse);
						_ClearCallbacks();
						return;
					}
				}				
				
				//check if valid, return error otherwise
				if (!deserializedResponse.IsValid)
				{
					// The callback receives null for an invalid reply, and any cache entry under
					// this key is removed.
					deserializedResponse = null;
				}
			}
			
			//check if needsCache
			bool needsCache = deserializedResponse != null && m_callRateS > 0.0f;
			
			//cache response, 
			if (m_eventKey != null && m_eventKey.Length > 0)
			{
				// A cache hit also passes through here, so serving a cached response rewrites its
				// timestamp to now.
				if (CachedResponses.ContainsKey(m_eventKey))
				{
					if (needsCache)
					{
						//update Cached response
						CachedResponse cachedResponse = CachedResponses[m_eventKey];
						if (cachedResponse != null)
						{
							cachedResponse.Response = deserializedResponse;
							cachedResponse.LastCallTimeStampS = TimeUtils.UnixTimeStampNowServer;
						}
						else
						{
							cachedResponse = new CachedResponse(deserializedResponse, TimeUtils.UnixTimeStampNowServer);
						}
						CachedResponses[m_eventKey] = cachedResponse;
					}
					else
					{
						//remove cached response
						CachedResponses.Remove(m_eventKey);
					}
				}
				else if (needsCache)
				{
					//add cached response
					CachedResponses.Add(m_eventKey, new CachedResponse(deserializedResponse, TimeUtils.UnixTimeStampNowServer));
				}
			}
			
			//call callback
			_CallCallback(deserializedResponse);
			
			//clear event callbacks
			_ClearCallbacks();
		}

		protected virtual void _CallCallback(T deserializedResponse)
		{			
			if (m_callback != null)
			{
				try
				{
					m_callback(deserializedResponse);					
				}
				catch (Exception e)
				{
					// A throwing callback is logged, and the GS error handler, if one is set,
					// receives the same response.
					Debug.LogErrorFormat("Exception on GS callback: {0}", e.Message);
					if (m_GSErrorHandler != null)
					{
						m_GSErrorHandler(deserializedResponse);					
					}
				}
			}
		}

		/// <summary>
		/// Dropping the delegates after delivery stops a later reply from reaching them again.
		/// </summary>
		protected void _ClearCallbacks()
		{
			m_callback = null;
			m_GSErrorHandler = null;
			m_RCErrorHandler = null;
		}
	}
}
