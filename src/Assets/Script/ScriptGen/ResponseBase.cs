/*
 * Provides shared parsing and error tracking for GameSparks replies. A reply enters through
 * FromEventResponse or FromJSonString. The JSON is deserialized with MiniJSON, the node named by
 * m_JSONDictRoot is picked out, and FromJsonDict or FromJsonList is chosen by the node's shape.
 * Subclasses override those two methods to fill their fields, usually calling CheckRC first.
 * Transport errors land in GSErrors and rc codes in RCError, and the HasError and ErrorMessage
 * properties read both.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Services.GameSparks
{

    // Base Input Data Class

    [Serializable]
    public struct PropertyID
    {
        public string oid;

        public override string ToString()
        {
            return "{ oid : " + oid + " }";
        }
    }


    // Response Base Generic Class
    [Serializable]
    public class ResponseBase<T> where T : class
    {

        /// <summary>
        /// The CheckRC methods set this field: to NONE/OK on success, or to a new error holding the
        /// rc code and msg on failure.
        /// </summary>
        public GameSparksResponseError RCError;
        /// <summary>
        /// Holds the errors of the last failed CheckResponse. It is null when the transport
        /// reported none or the response was null.
        /// </summary>
        public global::GameSparks.Core.GSData GSErrors;
        /// <summary>
        /// Failed checks leave this false; each parser sets it true only on the paths it accepts.
        /// </summary>
        public bool IsValid;

        /// <summary>
        /// Key of the JSON node to parse; null or empty means the whole deserialized object.
        /// </summary>
        protected string m_JSONDictRoot = "scriptData";
        /// <summary>
        /// When false, the CheckRC methods report OK without reading rc, failing only on a missing
        /// response or dictionary.
        /// </summary>
        protected bool m_shouldCheckRCErrors = true;


        public ResponseBase(string JSONDictRoot = "scriptData", bool shouldCheckRCErrors = true)
        {
            m_JSONDictRoot = JSONDictRoot;
            m_shouldCheckRCErrors = shouldCheckRCErrors;
        }


        public bool HasRCError { get { return RCError.HasError; } }
        public bool HasGSErrors { get { return GSErrors != null; } }
        public bool HasError { get { return this.HasRCError || this.HasGSErrors; } }

        /// <summary>
        /// Returns this for chaining, but typed as ResponseBase&lt;T&gt;, so a cast is needed to
        /// reach subclass members.
        /// </summary>
        public ResponseBase<T> WithJSONDictRoot(string JSONDictRoot)
        {
            m_JSONDictRoot = JSONDictRoot;
            return this;
        }

        public ResponseBase<T> WithRCErrorsCheck(bool shouldCheckRCErrors)
        {
            m_shouldCheckRCErrors = shouldCheckRCErrors;
            return this;
        }

        /// <summary>
        /// GS errors take precedence: when both kinds are present, only the GS error JSON is shown,
        /// prefixed [GS]. Otherwise it shows the rc message prefixed [RC], or an empty string.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                string res = string.Empty;
                if (HasGSErrors)
                {
                    res = "[GS] " + GSErrors.JSON;
                }
                else if (HasRCError)
                {
                    res = "[RC] " + RCError.Message;
                }
                return res;
            }
        }

        public string ErrorMessageClean
        {
            get
            {
                string res = string.Empty;
                if (HasGSErrors)
                {
                    // Transport errors are replaced by a localized generic text, which requires
                    // Game.Instance to be set.
                    res = Game.Instance.Localizator.GetLoc("gamesparks.errors.ERR000", "An error occured");
                }
                else if (HasRCError)
                {
                    res = RCError.Message;
                }
                return res;
            }
        }

        /// <summary>
        /// The base default returns this as T, unchanged; subclasses override it to reset their
        /// fields.
        /// </summary>
        public virtual T FromDefault()
        {
            return this as T;
        }

        /// <summary>
        /// Returns FromDefault on a transport failure, or when the root node is missing or is
        /// neither an object nor an array. CheckResponse runs again inside
        /// _GetRootFromEventResponse.
        /// </summary>
        public virtual T FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            object eventObj = _GetRootFromEventResponse(eventResponse);
            if (eventObj is Dictionary<string, object>)
            {
                return FromJsonDict(eventObj as Dictionary<string, object>);
            }
            else if (eventObj is List<object>)
            {
                return FromJsonList(eventObj as List<object>);
            }
            else
            {
                return FromDefault();
            }

        }

        public virtual T FromJSonString(string jsonStr)
        {
            object dataObj = _GetRootFromJSONString(jsonStr);
            if (dataObj is Dictionary<string, object>)
            {
                return FromJsonDict(dataObj as Dictionary<string, object>);
            }
            else if (dataObj is List<object>)
            {
                return FromJsonList(dataObj as List<object>);
            }
            else
            {
                return FromDefault();
            }
        }

        public virtual T FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // IsValid is set only when the rc check passes, but FromDefault is returned either
            // way.
            if (CheckRC(dictRoot))
            {
                IsValid = true;
            }
            return FromDefault();

        }
        public virtual T FromJsonList(List<object> listRoot)
        {

            IsValid = true;
            return FromDefault();
        }

        public virtual bool CheckResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            bool errors = false;
            if (eventResponse == null || (errors = eventResponse.HasErrors))
            {
                if (errors)
                {
                    GSErrors = eventResponse.Errors;
                    UnityEngine.Debug.LogErrorFormat(StringExtension.ColorTo("[{0} GS Error] {1}", "ff4000ff"), typeof(T).ToString(), GSErrors.JSON);


                    if (GSErrors.JSON != null)
                    {
                        // Lower-casing makes the match case-insensitive, so NotAuthorized or
                        // TIMEOUT anywhere in the error JSON shows the disconnected screen,
                        // provided that screen exists and CheckNetwork returns true.
                        if (GSErrors.JSON.ToLower().Contains("notauthorized") || GSErrors.JSON.ToLower().Contains("timeout"))
                        {
                            if (Singleton<DisconnectedScreen>.Instance != null && Singleton<DisconnectedScreen>.Instance.CheckNetwork())
                            {
                                Singleton<DisconnectedScreen>.Instance.ForceShowScreen();
                            }
                        }
                    }
                }
                else
                {
                    // A null response clears GSErrors but still returns false.
                    GSErrors = null;
                }

                return false;
            }

            GSErrors = null;
            return true;
        }

        /// <summary>
        /// Reads rc and msg from ScriptData rather than from the parsed JSON root. A null response
        /// is always a KO. With checking off, any other response is OK; with checking on, a null
        /// ScriptData is a KO.
        /// </summary>
        public virtual bool CheckRC(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            if (eventResponse == null)
            {
                RCError.MainType = GameSparksResponseError.TypeMain.RC;
                RCError.Type = GameSparksResponseError.TypeSub.KO;
                return false;
            }
            if (!m_shouldCheckRCErrors)
            {
                RCError.MainType = GameSparksResponseError.TypeMain.NONE;
                RCError.Type = GameSparksResponseError.TypeSub.OK;
                return true;
            }
            if (eventResponse.ScriptData == null)
            {
                RCError.MainType = GameSparksResponseError.TypeMain.RC;
                RCError.Type = GameSparksResponseError.TypeSub.KO;

                return false;
            }

            return _CheckRC(eventResponse.ScriptData.GetString("rc"), eventResponse.ScriptData.GetString("msg"));
        }

        public virtual bool CheckRC(Dictionary<string, object> dictRoot)
        {
            if (!m_shouldCheckRCErrors)
            {
                if (dictRoot == null)
                {
                    RCError.MainType = GameSparksResponseError.TypeMain.RC;
                    RCError.Type = GameSparksResponseError.TypeSub.KO;

                    return false;
                }
                RCError.MainType = GameSparksResponseError.TypeMain.NONE;
                RCError.Type = GameSparksResponseError.TypeSub.OK;

                return true;
            }
            else
            {
                // A null dictionary or a missing rc key is passed on as ko, which fails. msg is
                // passed only when present.
                return _CheckRC((dictRoot == null || !dictRoot.ContainsKey("rc")) ? "ko" : dictRoot["rc"].ToString()
                        , (dictRoot != null && dictRoot.ContainsKey("msg")) ? dictRoot["msg"].ToString() : null);
            }
        }

        protected virtual bool _CheckRC(string rc, string msg)
        {
            // The comparison is ordinal and case-sensitive: "ok" passes, while "OK" or "ko" builds
            // a new error from the code and message and logs it.
            if (rc != "ok")
            {
                RCError = new GameSparksResponseError(GameSparksResponseError.TypeMain.RC, rc, msg);
                UnityEngine.Debug.LogError("<color=#ff0000ff>[" + typeof(T).ToString() + " RC Error]\n" + rc + (msg != null ? " : " + msg : string.Empty) + "</color>");
                return false;
            }
            RCError.MainType = GameSparksResponseError.TypeMain.NONE;
            RCError.Type = GameSparksResponseError.TypeSub.OK;
            return true;
        }

        /// <summary>
        /// Gets the root element from the event response. Can be null
        /// </summary>
        /// <returns>The root from event response.</returns>
        /// <param name="eventResponse">Event response.</param>
        protected object _GetRootFromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return null;

            return _GetRootFromJSONString(eventResponse.JSONString);
        }

        /// <summary>
        /// Gets the root from JSON string. Can be null
        /// </summary>
        /// <returns>The root from JSON string.</returns>
        /// <param name="jsonStr">Json string.</param>
        protected object _GetRootFromJSONString(string jsonStr)
        {
            // Anything that is not a JSON object at the top level becomes null here.
            Dictionary<string, object> rootHash = MiniJSON.Json.Deserialize(jsonStr) as Dictionary<string, object>;

            if (string.IsNullOrEmpty(m_JSONDictRoot))
            {
                return rootHash;
            }
            else if (rootHash == null || !rootHash.ContainsKey(m_JSONDictRoot))
            {
                return null;
            }
            return rootHash[m_JSONDictRoot];
        }
    }

}
