/*
 * Receives server script pushes through the GameSparks ScriptMessage event, unwraps the JSON
 * payload's "data" object, and routes it by extension code to one handler. The handlers are tried
 * in a fixed chain. Each returns false when the code is not its own, and true once it has taken
 * the message, even if it then gives up on bad data, so at most one handler acts on any push.
 * Boat-state and purchase pushes update the local player, the in-game, viewer and loading states,
 * and the credits shop. Chat and team pushes feed the social and chat popups and the teams screen.
 * The popup references are cached in fields and looked up lazily, because they may not exist when
 * the manager wakes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;

namespace Services.GameSparks
{
    public class MessagesManager : Singleton<MessagesManager>
    {
        /// <summary>
        /// Extension codes compared against ScriptMessage.ExtCode; each handler claims only the
        /// codes it tests for.
        /// </summary>
        public const string BoatStatePush = "boatStatePush";
        public const string PurshasePush = "purchasePush";

        /// <summary>
        /// Both codes go to the same chat handler. They differ only in one case: a "messagePushed"
        /// whose "system" object cannot be parsed is dropped, while a "messagePush" is still shown
        /// without it.
        /// </summary>
        public const string MessagePush = "messagePush";
        public const string MessagePushed = "messagePushed";

        public const string TeamMessagePush = "teamMessage";

        /// <summary>
        /// Cached scene popups, filled by FindObjectOfType on first need and searched for again on
        /// every message while still null.
        /// </summary>
        private OverlayPopupSocial socialPopup;
        private OverlayPopupChat chatPopup;

        /// <summary>
        /// Codes handled by the switch in _OnTeamPush; any other code falls out of that switch
        /// unhandled.
        /// </summary>
        public const string TeamBan = "teamBan";
        public const string TeamDisband = "teamDisband";
        public const string TeamJoin = "teamJoin";
        public const string TeamLeave = "teamLeave";
        public const string TeamPromote = "teamPromote";
        public const string TeamUpdate = "teamUpdate";

        protected override void OnAwake()
        {
            // The static listener is subscribed on awake and released in OnDestroy, so a destroyed
            // manager stops receiving pushes.
            ScriptMessage.Listener += _OnScriptMessage;
        }
        private void OnDestroy()
        {
            ScriptMessage.Listener -= _OnScriptMessage;
        }

        private void _OnScriptMessage(ScriptMessage message)
        {
            if (message == null)
                return;

            // A null extension code becomes "None", which matches no handler, so such a message is
            // parsed, logged under that tag if malformed, and otherwise ignored.
            var extCode = message.ExtCode != null ? message.ExtCode : "None";
            if (message.JSONString == null || message.JSONString.Length == 0)
            {
                Debug.LogErrorFormat(this, "[{0}][_OnScriptMessage] No json string to process".ColorTo("ff4000ff"), extCode);
                return;
            }

            var dictRoot = (MiniJSON.Json.Deserialize(message.JSONString) as Dictionary<string, object>);
            // The payload must be a JSON object whose "data" member is itself an object. dictRoot
            // is reassigned to that inner object, so every handler reads keys from the payload:
            // {"data":{"msg":"hi"}} reaches the handlers as {"msg":"hi"}.
            if (dictRoot == null || !dictRoot.ContainsKey("data") || (dictRoot = dictRoot["data"] as Dictionary<string, object>) == null)
            {
                Debug.LogErrorFormat(this, "[{0}][_OnScriptMessage] Error converting data to dictionary".ColorTo("ff4000ff"), extCode);
                return;
            }

            // Routing does not depend on this order because the codes are distinct. The team
            // handler sits last because it checks six codes in one switch and returns false for
            // anything else.
            if (_OnBoatStatePush(extCode, dictRoot))
                return;
            if (_OnPurchasePush(extCode, dictRoot))
                return;
            if (_OnMessagePush(extCode, dictRoot))
                return;
            if (_OnTeamMessagePush(extCode, dictRoot))
                return;
            if (_OnTeamPush(extCode, dictRoot))
                return;
        }

        /// <summary>
        /// Walks Game.Instance, its players manager and Me with a null check at each step,
        /// returning null when any link is missing.
        /// </summary>
        private PlayerMe _GetPlayer(string extCode)
        {
            var game = Game.Instance;
            var playersManager = game != null ? game.PlayersManager : null;
            var me = playersManager != null ? playersManager.Me : null;
            if (me == null)
            {
                return null;
            }

            return me;
        }

        private bool _OnBoatStatePush(string extCode, Dictionary<string, object> dictRoot)
        {
            if (extCode != BoatStatePush)
                return false;

            // Once the code matches, every exit returns true, so a boat-state push with no player,
            // no race context or bad JSON is consumed here and not offered to later handlers.
            var me = _GetPlayer(extCode);
            if (me == null)
                return true;
            
            // Clear potentially obsolete boat state (triggering displayed message if needed)
            me.ClearTempData();

            // Get race data from current state
            var game = Game.Instance;
            var fsm = game != null ? game.FSM : null;
            var currRaceConfig = fsm != null ? fsm.CurrState as StateInGame : null;
            var currViewerRaceConfig = fsm != null ? fsm.CurrState as StateInViewer : null;
            var currLoadRaceConfig = fsm != null ? fsm.CurrState as StateInGameLoading : null;
            // Race id and leg number come from whichever of the in-game, viewer or loading states
            // is current. They stay 0 when the current state is none of these, and a 0 in either
            // one aborts the push.
            int raceId = 0, legNum = 0;

            if (currRaceConfig != null && currRaceConfig.EnterRaceData != null)
            {
                raceId = currRaceConfig.EnterRaceData.RaceId;
                legNum = currRaceConfig.EnterRaceData.LegNum;
            }
            else if (currViewerRaceConfig != null && currViewerRaceConfig.EnterRaceData != null)
            {
                raceId = currViewerRaceConfig.EnterRaceData.RaceId;
                legNum = currViewerRaceConfig.EnterRaceData.LegNum;
            }
            else if (currLoadRaceConfig != null && currLoadRaceConfig.EnterRaceData != null)
            {
                raceId = currLoadRaceConfig.EnterRaceData.RaceId;
                legNum = currLoadRaceConfig.EnterRaceData.LegNum;
            }

            if (raceId == 0 || legNum == 0)
            {
                Debug.LogErrorFormat(this, "[{0}][_OnScriptMessage] Could not find proper race id/leg num".ColorTo("ff4000ff"), extCode);
                return true;
            }

            // Get new boat state
            var boatState = new DataBoatState();
            if (!boatState.FromJsonDict(dictRoot)) // Error
            {
                Debug.LogError("[boatStatePush][_OnScriptMessage] Error deserializing boat state".ColorTo("ff4000ff"), this);
                return true;
            }
            // A state for another race or leg is discarded silently, e.g. a push for race 7 leg 2
            // while the current state holds race 7 leg 3.
            if (boatState._id.race_id != raceId || boatState._id.leg_num != legNum) // We are not in this leg
            {
                return true;
            }

            Debug.LogFormat("[boatStatePush][_OnScriptMessage] Refreshing player's boat state (coords : {0})".ColorTo("addb00ff"), boatState != null ? boatState.pos.ToVector2().ToString() : "unknown");


            RankingDisplay rd = Singleton<RankingDisplay>.Instance;
            if (rd)
            {
                // Cancelling before rescheduling makes a burst of pushes produce a single ranking
                // refresh, 5 seconds after the last of them.
                rd.CancelInvoke("Refresh");
                rd.Invoke("Refresh", 5f);
            }

            // SAIL ID CHECK
            if (boatState.sail > BoatSailType.VG || boatState.sail < 0)
            {
                new global::GameSparks.Api.Requests.LogEventRequest()
                    .SetEventKey("Admin_LogForUser")
                    .SetEventAttribute("source", "BoatStatePush: Received bad sail Id:" + boatState.sail)
                    .SetEventAttribute("msg", "leg: " + raceId + "/" + legNum + " ,platform: " + Application.platform.ToString() + ", boatState: " + boatState.ToString())
                    .SetEventAttribute("level", "warn")
                    .Send((response) => { });
            }

            if (Singleton<RefreshManager>.Instance != null)
                Singleton<RefreshManager>.Instance.RefreshBoatState("MessagesManager._OnBoatStatePush(1)", boatState);


            return true;
        }

        private bool _OnPurchasePush(string extCode, Dictionary<string, object> dictRoot)
        {
            if (extCode != PurshasePush)
                return false;

            StateInGame gameState = null; // Needed to refresh player's motorization on the fly
            StateInViewer viewerState = null;
            StateInGameLoading loadState = null;
            var game = Game.Instance;
            var fsm = game != null ? game.FSM : null;
            // Unlike the boat-state handler, which casts only the current FSM state, this fetches
            // each of the three state types, so every one found receives the new options and
            // credits.
            if (fsm != null)
            {
                gameState = fsm.GetState<StateInGame>();
                viewerState = fsm.GetState<StateInViewer>();
                loadState = fsm.GetState<StateInGameLoading>();
            }

            // Options, credits and transaction details are read independently. A problem in one
            // part only logs, and the remaining parts still run.
            object valueObj;

            // Is full pack
            var isFullPack = false;
            // A missing key leaves isFullPack false. A present value is parsed from its string
            // form, so a JSON true (ToString gives "True") parses, and an unparsable value resets
            // it to false. The options block below may overwrite it.
            if (dictRoot.TryGetValue("isFullPack", out valueObj) && valueObj != null && !bool.TryParse(valueObj.ToString(), out isFullPack))
                isFullPack = false;

            // Options (laser, foil, motor)
            List<object> options = null;
            // Each option string is parsed into a BoatOptionType flag and ORed into one value;
            // entries that fail to parse are skipped, so two valid names and one unknown name give
            // the OR of the two valid flags.
            if (dictRoot.TryGetValue("options", out valueObj) && ((options = (dictRoot["options"] as List<object>)) != null))
            {
                int numOptions;
                if ((numOptions = options.Count) > 0)
                {
                    var optionsType = BoatOptionType.NONE;
                    for (int i = 0; i < numOptions; i++)
                    {
                        var option = BoatOptionType.NONE;
                        if (EnumExtensions.TryParse(option, options[i].ToString(), out option))
                            optionsType |= option;
                    }
                    options.Clear();
                    options = null;
                    valueObj = null;

                    var me = _GetPlayer(extCode);
                    if (me != null)
                    {
                        isFullPack = !me.IsFullOptions(false) && ((optionsType | BoatOptionType.skin) == BoatOptionType.FULL); // Previously didn't have full options but received all/full options now + no skin involved => full pack
                        // SetOptions runs after the full-pack test because IsFullOptions(false)
                        // must still see the options the player had before this purchase.
                        me.SetOptions(optionsType);
                    }
                    // The new option set is copied into the current boat state of each FSM state
                    // that holds one, so those states match the player's options.
                    if (gameState != null && gameState.EnterRaceData != null)
                    {
                        if (gameState.EnterRaceData.CurrentBoatState != null)
                        {
                            if (gameState.EnterRaceData.CurrentBoatState.boatState != null)
                                gameState.EnterRaceData.CurrentBoatState.boatState.options = optionsType;
                        }
                    }
                    if (viewerState != null && viewerState.EnterRaceData != null)
                    {
                        if (viewerState.EnterRaceData.CurrentBoatState != null)
                        {
                            if (viewerState.EnterRaceData.CurrentBoatState.boatState != null)
                                viewerState.EnterRaceData.CurrentBoatState.boatState.options = optionsType;
                        }
                    }
                    if (loadState != null && loadState.EnterRaceData != null)
                    {
                        if (loadState.EnterRaceData.CurrentBoatState != null)
                        {
                            if (loadState.EnterRaceData.CurrentBoatState.boatState != null)
                                loadState.EnterRaceData.CurrentBoatState.boatState.options = optionsType;
                        }
                    }
                    Debug.LogFormat(this, "[{0}][_OnScriptMessage] Option set to {1}", extCode, optionsType.ToString());
                }
                else
                    Debug.LogWarningFormat(this, "[{0}][_OnScriptMessage] Could not deserialize options properly", extCode);
            }
            else
                Debug.LogWarningFormat(this, "[{0}][_OnScriptMessage] Could not deserialize options properly", extCode);
            
            // Credits
            var numCreditsAdded = 0;
            // numCreditsAdded is only logged and forwarded to the shop; the credit values actually
            // stored come from the "balance" object.
            if (dictRoot.TryGetValue("numCreditsAdded", out valueObj) && valueObj != null && !int.TryParse(valueObj.ToString(), out numCreditsAdded))
                numCreditsAdded = 0;
            Dictionary<string, object> balanceDict = null;
            if (dictRoot.TryGetValue("balance", out valueObj) && ((balanceDict = valueObj as Dictionary<string, object>) != null))
            {
                var balanceData = new DataBalance().FromJsonDictNoCheck(balanceDict);
                // A player balance below 0 marks the balance as unusable and leaves all credits
                // untouched. Otherwise a negative free balance is clamped to 0 and copied into
                // each state's current boat state, and the player balance becomes
                // Game.PermanentCredits.
                if (balanceData.player > -1)
                {
                    if (balanceData.free < 0)
                        balanceData.free = 0;

                    if (gameState != null && gameState.EnterRaceData != null)
                    {
                        if (gameState.EnterRaceData.CurrentBoatState != null)
                        {
                            gameState.EnterRaceData.CurrentBoatState.FreeCredits = balanceData.free;
                        }
                    }
                    if (viewerState != null && viewerState.EnterRaceData != null)
                    {
                        if (viewerState.EnterRaceData.CurrentBoatState != null)
                        {
                            viewerState.EnterRaceData.CurrentBoatState.FreeCredits = balanceData.free;
                        }
                    }
                    if (loadState != null && loadState.EnterRaceData != null)
                    {
                        if (loadState.EnterRaceData.CurrentBoatState != null)
                        {
                            loadState.EnterRaceData.CurrentBoatState.FreeCredits = balanceData.free;
                        }
                    }

                    if (game != null)
                    {
                        game.PermanentCredits = balanceData.player;
                        Debug.LogFormat(this, "[{0}][_OnScriptMessage] Setting permanent credits to {1} (num credits added : {2})", extCode, balanceData.player, numCreditsAdded);
                    }
                }
                else
                    Debug.LogErrorFormat(this, "[{0}][_OnScriptMessage] Could not deserialize balance properly", extCode);
            }
            else
                Debug.LogErrorFormat(this, "[{0}][_OnScriptMessage] No proper balance object set", extCode);

            // Get transaction details
            TransactionDetails? transactionDetails = null;
            // Transaction details stay null unless "transactionId" is present; packId and packName
            // default to empty strings when absent.
            if (dictRoot.TryGetValue("transactionId", out valueObj) && valueObj != null)
            {
                string transactionId = valueObj.ToString(),
                    packId = string.Empty,
                    packName = string.Empty;
                if (dictRoot.TryGetValue("packId", out valueObj) && valueObj != null)
                    packId = valueObj.ToString();
                if (dictRoot.TryGetValue("packName", out valueObj) && valueObj != null)
                    packName = valueObj.ToString();
                
                transactionDetails =  new TransactionDetails(transactionId, packId, packName);
            }
            else
                Debug.LogError("Cant deserialize transaction details");
            
            // Manager info
            var manager = Singleton<CreditsShopManager>.Instance;
            // The shop manager is told of a successful purchase whenever it exists, as FULL_PACK
            // or PACK according to isFullPack. This call is made whether or not the option,
            // balance or transaction parts parsed.
            if (manager != null)
            {
                manager.OnDone(PurchaseProcessResult.Success, null, isFullPack ? PurchaseProductType.FULL_PACK : PurchaseProductType.PACK, numCreditsAdded, transactionDetails);
            }

            return true;
        }

        private bool _OnMessagePush(string extCode, Dictionary<string, object> dictRoot)
        {
            if (extCode != MessagePush && extCode != MessagePushed)
                return false;
            
            if (socialPopup == null)
            {
                socialPopup = FindObjectOfType<OverlayPopupSocial>();
            }
            if (chatPopup == null)
            {
                chatPopup = FindObjectOfType<OverlayPopupChat>();
            }

            object valueObj;
            // Missing or null fields default to "unknown", so the popups always receive non-null
            // strings.
            string id = "unknown", displayName = "unknown", text = "unknown";
            if (dictRoot.TryGetValue("id", out valueObj) && valueObj != null)
                id = valueObj.ToString();
            if (dictRoot.TryGetValue("displayName", out valueObj) && valueObj != null)
                displayName = valueObj.ToString();
            if (dictRoot.TryGetValue("msg", out valueObj) && valueObj != null)
                text = valueObj.ToString();
            SystemMessage sys = null;
            // A present "system" key is parsed into a SystemMessage. FromJsonDict returns null
            // when any required field is missing; in that case a messagePushed is dropped, while a
            // messagePush continues with sys null.
            if (dictRoot.TryGetValue("system", out valueObj))
            {
                sys = new SystemMessage().FromJsonDict(valueObj as Dictionary<string, object>);
                if (sys == null && extCode == MessagePushed) // Message should be sent by console - ignore if unparsable
                    return true;
            }

            // The message goes to both the social popup and the chat popup when each is present;
            // with neither found, it is consumed without being displayed.
            if (socialPopup != null)
            {
                socialPopup.ChatViewportOtherTalk(id, text, sys);
            }

            if (chatPopup != null)
            {
                chatPopup.ChatPersonalTalkOther(id, displayName, text, sys);
            }

            
            return true;
        }
        
        private bool _OnTeamMessagePush(string extCode, Dictionary<string, object> dictRoot)
        {
            if (extCode != TeamMessagePush)
                return false;

            // Display name
            string displayName = "unknown", text = "unknown", id = "unknown";
            object valueObj;
            if (dictRoot.TryGetValue("displayName", out valueObj) && valueObj != null)
                displayName = valueObj.ToString();
            if (dictRoot.TryGetValue("msg", out valueObj) && valueObj != null)
                text = valueObj.ToString();
            if (dictRoot.TryGetValue("id", out valueObj) && valueObj != null)
                id = valueObj.ToString();

            // Shares the cached chatPopup field with the other handlers, searching the scene only
            // while it is still null.
            if (chatPopup == null)
            {
                chatPopup = FindObjectOfType<OverlayPopupChat>();
            }

            if (chatPopup != null)
            {
                chatPopup.ChatTeamTalkOther(id, displayName, text);
            }

            return true;
        }

        /// <summary>
        /// Builds a localized team system line from "template" and an optional nested "data.who",
        /// then posts it to team chat. It returns with no output when "template" is missing, or
        /// when "data" is present but lacks "who"; without "data", the name stays "unknown". The
        /// dictionary here is already the push payload, so this "data" is a second level nested
        /// inside it.
        /// </summary>
        private void _GetSystemChatMessage(Dictionary<string, object> dictRoot)
        {
            string who = "unknown", text = "unknown", template = string.Empty;
            object valueObj;

            if (dictRoot != null && dictRoot.TryGetValue("template", out valueObj) && valueObj != null)
                template = valueObj.ToString();
            else
                return;
            // Data
            if (dictRoot.TryGetValue("data", out valueObj) && valueObj != null)
            {
                var data = valueObj as Dictionary<string, object>;
                if (data.TryGetValue("who", out valueObj) && valueObj != null)
                    who = valueObj.ToString();
                else
                    return;
            }
            Debug.LogWarning("vro.app.teams." + template);
            var locMgr = Game.Instance != null ? Game.Instance.Localizator : null;
            // The localization key is "vro.app.teams." plus the template. "{0} " plus the template
            // is given to GetLoc as its second argument and is used directly when there is no
            // localizer. Without a localizer, template "join" with who "P1" gives "P1 join".
            text = string.Format(locMgr ? locMgr.GetLoc("vro.app.teams." + template, "{0} " + template) : "{0} " + template, who);

            if (chatPopup == null)
            {
                chatPopup = FindObjectOfType<OverlayPopupChat>();
            }

            if (chatPopup != null)
            {
                chatPopup.ChatTeamTalkSystem(text);
            }

        }


        private bool _OnTeamPush(string extCode, Dictionary<string, object> dictRoot)
        {
            // Read once before the switch; a null screen makes _TeamPushCheck fail, so team codes
            // are then consumed with no effect.
            var teamsScreen = TeamsScreen.Instance;

            // Every team code returns true even when its check fails, so it never reaches another
            // handler; only unknown codes return false.
            switch (extCode)
            {
                case TeamBan:
                    {
                        string playerId;
                        if (!_TeamPushCheck(teamsScreen, dictRoot, out playerId))
                            return true;
                        // Ban, join, leave and promote post a system line to team chat before
                        // notifying the teams screen; disband and update only notify the screen.
                        _GetSystemChatMessage(dictRoot);
                        teamsScreen.OnMemberBannedMessage(playerId);
                    }
                    return true;
                case TeamDisband:
                    {
                        string playerId;
                        // Disband is the only code accepted without a "playerId", so it passes
                        // false here and ignores the out value.
                        if (!_TeamPushCheck(teamsScreen, dictRoot, out playerId, false))
                            return true;
                        teamsScreen.OnTeamDisbandMessage();
                    }
                    return true;
                case TeamJoin:
                    {
                        string playerId;
                        if (!_TeamPushCheck(teamsScreen, dictRoot, out playerId))
                            return true;
                        _GetSystemChatMessage(dictRoot);
                        teamsScreen.OnMemberJoinMessage(playerId);
                    }
                    return true;
                case TeamLeave:
                    {
                        string playerId;
                        if (!_TeamPushCheck(teamsScreen, dictRoot, out playerId))
                            return true;
                        _GetSystemChatMessage(dictRoot);
                        teamsScreen.OnMemberLeaveMessage(playerId);
                    }
                    return true;
                case TeamPromote:
                    {
                        string playerId;
                        if (!_TeamPushCheck(teamsScreen, dictRoot, out playerId))
                            return true;
                        _GetSystemChatMessage(dictRoot);
                        teamsScreen.OnMemberPromotedMessage(playerId);
                    }
                    return true;
                case TeamUpdate:
                    {
                        string playerId;
                        if (!_TeamPushCheck(teamsScreen, dictRoot, out playerId))
                            return true;
                        teamsScreen.OnTeamUpdateMessage(playerId);
                    }
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Returns true when the teams screen exists and, if requiresPlayerId is set, "playerId" is
        /// non-empty. userId receives the value's string form, or null when the key is missing or
        /// null.
        /// </summary>
        private bool _TeamPushCheck(TeamsScreen teamsScreen, Dictionary<string, object> dictRoot, out string userId, bool requiresPlayerId = true)
        {
            userId = null;
            if (teamsScreen == null)
                return false;

            // Get player id
            object valueObj;
            if (string.IsNullOrEmpty((userId = dictRoot.TryGetValue("playerId", out valueObj) && valueObj != null ? valueObj.ToString() : null)) && requiresPlayerId)
            {
                return false;
            }

            return true;
        }
    }
}
