using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using System.Linq;

/// <summary>
/// One server action entry. FromJsonDict fills only the fields that belong to the entry's action
/// type, and FromBoatActionsDictListToBoatActionsList turns a list of such entries into BoatAction
/// objects.
/// </summary>
public class BoatActionServerFormat
{
    /// <summary>
    /// Holds the entry's timestamp and action type. Id.FromJsonDict rounds the timestamp up to a
    /// multiple of 60000 before it is stored here.
    /// </summary>
    public Id _id;
    public Constants.SailsId sail_id;
    public List<Pos> pos;
    public List<int> idxs;
    /// <summary>
    /// Stays NaN unless a heading entry supplies a parseable "deg". Heading entries without one are
    /// rejected, so a parsed heading always carries a number.
    /// </summary>
    public float deg = Single.NaN;
    public bool autoTwa = false;
    public bool isProg = false;
    /// <summary>
    /// Set only for stealth entries, and only when "stealth" parses as a long; otherwise it stays
    /// null.
    /// </summary>
    public long? stealthMode;
    /// <summary>
    /// Used by sail and stealth entries. It falls back to 0 when "qty" is missing or unparseable.
    /// </summary>
    public int qty = 0;

    /// <summary>
    /// Converts a list of action dictionaries received from the server to a list of boat actions
    /// </summary>
    /// <param name="boatActionsDictList">Actions as received from the server</param>
    /// <returns>The boat actions, or null if there are none</returns>
    public static List<BoatAction> FromBoatActionsDictListToBoatActionsList(List<object> boatActionsDictList)
    {
        // A null list and an empty list both give null, not an empty list, so callers must handle
        // null.
        int length = boatActionsDictList?.Count ?? 0;
        if (length == 0)
            return null;
        // Programmed headings are gathered from every entry here and merged into a single prog
        // action after the loop, instead of one action per entry.
        List<BoatAction.Value> progs = new List<BoatAction.Value>();
        List<BoatAction> actions = new List<BoatAction>();
        BoatAction.Value wpVal;
        // Reused for each waypoint entry. It is cleared first and turned into a fresh array by
        // ToArray, so earlier waypoint actions keep their own values.
        List<BoatAction.Value> wpList = new List<BoatAction.Value>();
        int i, j;
        BoatActionServerFormat boatActionServerFormat;
        Dictionary<string, object> boatActionDict;
        BoatAction boatAction;
        for (i = 0 ; i < length ; ++i)
        {
            StringBuilder logBuilder = new StringBuilder("Actions deserialization : ".ColorTo("addb00ff"));
            boatActionDict = boatActionsDictList[i] as Dictionary<string, object>;
            if (boatActionDict == null)
            {
                UnityEngine.Debug.Log(logBuilder.Append("undefined").ToString().ColorTo("7a92ffff"));
            }
            else
            {
                UnityEngine.Debug.Log(logBuilder.Append(VRStringUtils.DictToString(boatActionDict, "{", "}").ColorTo("7a92ffff")));
                // Entries that FromJsonDict rejects are logged above and then skipped, so one bad
                // entry does not stop the rest.
                if ((boatActionServerFormat = new BoatActionServerFormat().FromJsonDict(boatActionDict)) == null)
                    continue;
                
                if (boatActionServerFormat._id.action == BoatActionType.wp)
                {
                    List<Pos> poss = boatActionServerFormat.pos;
                    int posLen = poss?.Count ?? 0;
                    if (posLen == 0)
                        continue;
                    wpList.Clear();
                    for (j = 0 ; j < posLen ; ++j)
                    {
                        Pos pos = poss[j];
                        wpVal = new BoatAction.Value();
                        wpVal.lat = pos.lat;
                        wpVal.lon = pos.lon;
                        // idxs is filled alongside pos, one index for each accepted position, so
                        // index j matches. A position without a usable "idx" carries -2.
                        wpVal.idx = boatActionServerFormat.idxs[j];
                        // Waypoint values carry only position and index; heading, autoTwa and time
                        // are left empty.
                        wpVal.autoTwa = null;
                        wpVal.heading = Single.NaN;
                        wpVal.ts = 0;
                        wpList.Add(wpVal);
                    }

                    if (wpList.Count == 0)
                        continue;
                    boatAction = new BoatAction(BoatActionType.wp, wpList.ToArray());
                    boatAction.ts = boatActionServerFormat._id.ts;
                    actions.Add(boatAction);
                }
                else if (boatActionServerFormat._id.action == BoatActionType.sail)
                {
                    if (boatActionServerFormat.sail_id == Constants.SailsId.none)
                        continue;
                    // The sail id is passed as the action's float value, together with the
                    // quantity.
                    boatAction = new BoatAction(BoatActionType.sail, (float)boatActionServerFormat.sail_id, boatActionServerFormat.qty);
                    boatAction.ts = boatActionServerFormat._id.ts;
                    actions.Add(boatAction);
                }
                else if (boatActionServerFormat._id.action == BoatActionType.heading)
                {
                    // A non-programmed heading becomes its own action at once. A programmed one is
                    // only collected and joins the merged prog action below.
                    if (!boatActionServerFormat.isProg)
                    {
                        boatAction = new BoatAction(BoatActionType.heading, boatActionServerFormat.deg, boatActionServerFormat.autoTwa);
                        boatAction.ts = boatActionServerFormat._id.ts;
                        actions.Add(boatAction);
                        continue;
                    }

                    // NaN latitude and longitude give the programmed value no position; it keeps
                    // its heading, autoTwa and the entry's rounded timestamp.
                    wpVal = new BoatAction.Value();
                    wpVal.lat = Single.NaN;
                    wpVal.lon = Single.NaN;
                    wpVal.autoTwa = boatActionServerFormat.autoTwa;
                    wpVal.heading = boatActionServerFormat.deg;
                    wpVal.ts = boatActionServerFormat._id.ts;
                    progs.Add(wpVal);
                }
                else if (boatActionServerFormat._id.action == BoatActionType.stealth)
                {
                    // Stealth actions carry only the quantity; stealthMode is not passed on.
                    boatAction = new BoatAction(BoatActionType.stealth, boatActionServerFormat.qty);
                    boatAction.ts = boatActionServerFormat._id.ts;
                    actions.Add(boatAction);
                }
            }
        } // end of for
        
        // Sorts programmed headings by ascending timestamp. List.Sort is not stable, so entries
        // with equal timestamps may end up in any order.
        progs.Sort(delegate(BoatAction.Value prog1, BoatAction.Value prog2)
        {
            if (prog1.ts < prog2.ts)
                return -1;
            if (prog1.ts > prog2.ts)
                return 1;
            return 0;
        });

        int nbProg = progs.Count;
        if (nbProg > 0)
        {
            // Keeps the latest MaxNum entries. With 7 sorted progs and MaxNum 5, GetRange(2, 5)
            // keeps indices 2 to 6 and drops the two earliest.
            if (nbProg > ProgramControlManager.MaxNum)
            {
                UnityEngine.Debug.LogWarningFormat("Too many progs received ({0}/{1}), truncating it".ColorTo("ffce00ff"),
                    progs.Count, ProgramControlManager.MaxNum);
                progs = progs.GetRange(nbProg - ProgramControlManager.MaxNum, ProgramControlManager.MaxNum);
                nbProg = ProgramControlManager.MaxNum;
            }
            boatAction = new BoatAction(BoatActionType.prog, progs.ToArray());
            // Finds the largest non-zero timestamp. After the sort this is the last entry's time
            // unless every timestamp is zero.
            long ts = 0;
            for (i = 0 ; i < nbProg ; ++i)
            {
                if (ts == 0 || ts < progs[i].ts)
                    ts = progs[i].ts;
            }

            // When every prog had timestamp 0, the current server time scaled by 1000 is used
            // instead.
            boatAction.ts = (ts == 0 ? TimeUtils.UnixTimeStampNowServer * 1000 : ts);
            actions.Add(boatAction);
        }

        // Returns null when no entry produced an action, just as for empty input.
        return actions.Count == 0 ? null : actions;
    }

    /// <summary>
    /// Returns this when the entry is usable and null otherwise. Fields may already have changed
    /// before a null return, so a rejected instance should not be reused.
    /// </summary>
    public BoatActionServerFormat FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
            return null;
        object obj;
        if (!dictRoot.TryGetValue("_id", out obj) ||
            (_id = new Id().FromJsonDict(obj as Dictionary<string, object>)) == null)
        {
            obj = null;
            return null;
        }

        if (_id.action == BoatActionType.sail)
        {
            int sailId;
            // The value goes through ToString before int.TryParse, so a boxed long or a whole
            // double such as 3.0 parses. A value like 3.5 fails and rejects the entry.
            if (!dictRoot.TryGetValue("sail_id", out obj) || obj == null || !int.TryParse(obj.ToString(), out sailId))
            {
                obj = null;
                return null;
            }
            // The cast does not check that the number names a defined sail. Only none is rejected.
            sail_id = (Constants.SailsId)sailId;
            if (sail_id == Constants.SailsId.none)
            {
                obj = null;
                return null;
            }
            // qty is optional here; when it is missing the entry is still accepted with 0.
            if (!dictRoot.TryGetValue("qty", out obj) || obj == null || !int.TryParse(obj.ToString(), out qty))
                qty = 0;
            obj = null;
            return this;
        }

        if (_id.action == BoatActionType.wp)
        {
            // Fresh lists on each call keep an earlier parse from leaking positions into this one.
            pos = new List<Pos>();
            idxs = new List<int>();
            if (!dictRoot.TryGetValue("pos", out obj) || obj == null)
            {
                obj = null;
                return null;
            }
            // A "pos" value that is not a list, or an empty list, rejects the whole entry.
            List<object> posList = obj as List<object>;
            int length = posList?.Count ?? 0;
            if (length == 0)
            {
                obj = null;
                return null;
            }
            Pos? position;
            Dictionary<string, object> posDict;
            int idx;
            for (int i = 0 ; i < length ; ++i)
            {
                posDict = posList[i] as Dictionary<string, object>;
                position = new Pos().FromJsonDict(posDict);
                // Positions that fail to parse are skipped before an index is added, so pos and
                // idxs keep the same length.
                if (!position.HasValue)
                    continue;
                pos.Add(position.Value);
                if (!posDict.TryGetValue("idx", out obj) || obj == null || !int.TryParse(obj.ToString(), out idx))
                {
                    obj = null;
                    // -2 marks a position whose "idx" is missing or not an integer.
                    idx = -2;
                }
                idxs.Add(idx);
            }
            // Rejected when every listed position failed to parse.
            if (pos.Count == 0)
            {
                obj = null;
                return null;
            }
            obj = null;
            return this;
        }

        if (_id.action == BoatActionType.heading)
        {
            // Heading entries need "deg". It is parsed from the value's string form, so boxed
            // numbers and numeric strings are both accepted.
            if (!dictRoot.TryGetValue("deg", out obj) || obj == null || !float.TryParse(obj.ToString(), out deg))
            {
                obj = null;
                return null;
            }
            // bool.TryParse ignores case and accepts "True" and "false", but a numeric 1 fails and
            // falls back to false. The same holds for isProg.
            if (!dictRoot.TryGetValue("autoTwa", out obj) || obj == null || !bool.TryParse(obj.ToString(), out autoTwa))
                autoTwa = false;
            if (!dictRoot.TryGetValue("isProg", out obj) || obj == null || !bool.TryParse(obj.ToString(), out isProg))
                isProg = false;
            return this;
        }

        if (_id.action == BoatActionType.stealth)
        {
            stealthMode = null;
            long stealth;
            // Stealth entries are accepted even without "stealth" or "qty"; those fields then fall
            // back to null and 0.
            if (dictRoot.TryGetValue("stealth", out obj) && obj != null && long.TryParse(obj.ToString(), out stealth))
                stealthMode = stealth;
            if (!dictRoot.TryGetValue("qty", out obj) || obj == null || !int.TryParse(obj.ToString(), out qty))
                qty = 0;
            return this;
        }

        // Any other action type, prog and none included, is rejected, so the list converter skips
        // such entries.
        return null;
    }

    /// <summary>
    /// Shared key of every server action: the time and the action name. Both are required.
    /// </summary>
    public class Id
    {
        public long ts;
        public BoatActionType action;

        public Id FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (dictRoot == null)
                return null;
            object objId;
            // "ts" must be present, non-null, non-empty and parse as a long; otherwise the whole
            // entry is rejected.
            if (dictRoot.ContainsKey("ts") &&
                (objId = dictRoot["ts"]) != null && objId.ToString().Length > 0 &&
                long.TryParse(objId.ToString(), out ts))
            {
                // Rounds up to the next multiple of 60000. For example, 125000 / 60000 = 2.083,
                // the ceiling is 3, and ts becomes 180000; 120000 stays as it is.
                double remainder = ts / 60000d;
                if (remainder != Math.Floor(remainder))
                    ts = (long)Math.Ceiling(remainder) * 60000L;
            }
            else
            {
                objId = null;
                return null;
            }

            // The action must name a BoatActionType member, or the entry is rejected.
            if (dictRoot.ContainsKey("action") &&
                (objId = dictRoot["action"]) != null &&
                _TryParseBoatActionType(objId.ToString(), out action))
            {
            }
            else
            {
                objId = null;
                return null;
            }

            objId = null;
            return this;
        }
        
        /// <summary>
        /// Compares the string with each enum name exactly and case-sensitively, so "WP" fails
        /// where "wp" matches. On failure it gives none and false.
        /// </summary>
        private bool _TryParseBoatActionType(string valueStr, out BoatActionType actionType)
        {
            if(valueStr == null)
            {
                actionType = BoatActionType.none;
                return false;
            }
            Array values = Enum.GetValues(typeof(BoatActionType));
            int length = values.Length;
            // Copies the untyped Array from Enum.GetValues into a typed array so the loop can
            // compare the names directly.
            BoatActionType[] vals = new BoatActionType[length];
            Array.Copy(values, vals, length);
            for (int i = 0 ; i < length ; ++i)
            {
                if (valueStr == vals[i].ToString())
                {
                    actionType = vals[i];
                    return true;
                }
            }
            actionType = BoatActionType.none;
            return false;
        }
    }
}

namespace Services.GameSparks
{
    /// <summary>
    /// Identifies a user's entry in a race leg. As a struct, FromJsonDict and FromDefault change
    /// the variable they are called on and return a copy of it.
    /// </summary>
    public struct _Id
    {
        public string user_id;
        public int race_id;
        public int leg_num;

        /// <summary>
        /// Omitted arguments give race 0 and leg 1, the same fallbacks FromJsonDict uses.
        /// </summary>
        public _Id(string userId, int raceId = 0, int legNum = 1)
        {
            user_id = userId;
            race_id = raceId;
            leg_num = legNum;
        }

        public _Id Copy()
        {
            return new _Id(user_id, race_id, leg_num);
        }

        public _Id FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary clears only user_id; race_id and leg_num keep their current
            // values.
            if (dictRoot == null)
                return FromDefault();
            object objId;
            // A missing or null "user_id" leaves the current user_id unchanged, unlike race_id and
            // leg_num, which are reset to their fallbacks.
            if (dictRoot.ContainsKey("user_id"))
            {
                if ((objId = dictRoot["user_id"]) != null)
                    user_id = objId.ToString();
            }
            if (!dictRoot.TryGetValue("race_id", out objId) || objId == null ||
                !int.TryParse(objId.ToString(), out race_id))
                race_id = 0;
            if (!dictRoot.TryGetValue("leg_num", out objId) || objId == null ||
                !int.TryParse(objId.ToString(), out leg_num))
                leg_num = 1;
            objId = null;
            return this;
        }

        public _Id FromDefault()
        {
            user_id = null;
            return this;
        }

        /// <summary>
        /// Only user_id is printed; race and leg are left out.
        /// </summary>
        public override string ToString()
        {
            return ((new StringBuilder("{ "))
                .AppendFormat("user_id : {0}", user_id)
                .Append(" }")).ToString();
        }
    }
    
    public class ResponseGetBoatState : ResponseBase<ResponseGetBoatState>
    {
        /// <summary>
        /// Becomes null when the response has no usable "boatState".
        /// </summary>
        public DataBoatState boatState = null;
        public List<BoatAction> actions;
        public DataBalance balanceRaw = default(DataBalance);
        /// <summary>
        /// The getter fills a zero free balance from boatState.credits, so a real zero is replaced
        /// by the boat's credits whenever boatState exists. It always overwrites player with
        /// Game.Instance.PermanentCredits. The setter writes free back to boatState and player back
        /// to Game.
        /// </summary>
        public DataBalance balance
        {
            get {
                if (balanceRaw.free == 0 && boatState != null)
                    balanceRaw.free = boatState.credits;
                balanceRaw.player = Game.Instance.PermanentCredits;
                return balanceRaw;
            }
            set {
                balanceRaw = value;
                if (boatState != null)
                    boatState.credits = balanceRaw.free;
                if (Game.Instance != null)
                    Game.Instance.PermanentCredits = balanceRaw.player;
            }
        }
        /// <summary>
        /// Same lazy fill as balance, but it reads and writes only the free credits and never
        /// touches Game.Instance.
        /// </summary>
        public int FreeCredits
        {
            get
            {
                if (balanceRaw.free == 0 && boatState != null)
                    balanceRaw.free = boatState.credits;
                return balanceRaw.free;
            }
            set
            {
                balanceRaw.free = value;
                if (boatState != null)
                    boatState.credits = balanceRaw.free;
            }
        }

        /// <summary>
        /// null when the server sent none or an empty string.
        /// </summary>
        public string partnerCode;

        public bool justEntered = false;

        /// <summary>
        /// Legs because the information can now be overwritted by the restricted areas
        /// </summary>
        public LegInfos leg = null;

        public ResponseGetBoatState() : base("scriptData", true)
        {
        }

        /// <summary>
        /// Add an action to the list of actions, replace the one with the same timestamp if there is one
        /// </summary>
        /// <param name="action">Action to be added</param>
        public void AddAction(BoatAction _action)
        {
            // On a matching timestamp and type the old entry is overwritten by _action.Copy();
            // otherwise _action itself is appended. The loop does not stop at a match, so with
            // duplicates the last one is replaced.
            BoatAction actionExisting = null;
            int existingIndex = -1;
            if (actions == null)
                actions = new List<BoatAction>();
            else
            {
                int length = actions.Count;
                int i = -1;
                while (++i < length)
                {
                    if (actions[i].ts == _action.ts && actions[i].type == _action.type)
                    {
                        actionExisting = actions[i];
                        existingIndex = i;
                    }
                }
            }

            if (actionExisting != null)
                actions[existingIndex] = _action.Copy();
            else
                actions.Add(_action);
        }

        /// <summary>
        /// Discards every queued action and keeps only a copy of the given one.
        /// </summary>
        public void SetOnlyAction(BoatAction boatAction)
        {
            if(actions != null)
                actions.Clear();
            else
                actions = new List<BoatAction>();
            actions.Add(boatAction.Copy());
        }

        /// <summary>
        /// Resets the boat state in place and empties actions and partnerCode. leg and the balance
        /// keep their values, and IsValid is not set.
        /// </summary>
        public override ResponseGetBoatState FromDefault()
        {
            UnityEngine.Debug.LogWarning("ResponseGetBoatState FromDefault".ColorTo("ffce00ff"));
            if (boatState != null)
                boatState.FromDefault();
            actions = new List<BoatAction>();
            partnerCode = null;
            return this;
        }

        public override ResponseGetBoatState FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A fresh boat state is created before CheckRC, so a failed response resets this new
            // object rather than an older one.
            boatState = new DataBoatState();
            if (!CheckRC(dictRoot))
                return FromDefault();

            if (!dictRoot.ContainsKey("boatState") ||
                !boatState.FromJsonDict(dictRoot["boatState"] as Dictionary<string, object>)
                )
            {
                boatState = null;
            }

            // actions can end up null when "boatActions" is a list that yields no valid action,
            // because the converter returns null. A missing or non-list value gives an empty list
            // instead.
            if (dictRoot.ContainsKey("boatActions"))
            {
                List<object> boatActionsDictList;
                if ((boatActionsDictList = dictRoot["boatActions"] as List<object>) != null)
                    actions = BoatActionServerFormat.FromBoatActionsDictListToBoatActionsList(boatActionsDictList);
                else
                    actions = new List<BoatAction>();
            }
            else
                actions = new List<BoatAction>();

            object objState;
            if (!dictRoot.TryGetValue("partnerCode", out objState) || objState == null ||
                (partnerCode = objState.ToString()).Length == 0)
                partnerCode = null;
            // leg becomes null only when the key is missing. When the key is present,
            // LegInfos.FromJsonDict gets the value even if it is not a dictionary.
            if (dictRoot.TryGetValue("leg", out objState))
                leg = new LegInfos().FromJsonDict(objState as Dictionary<string, object>);
            else
                leg = null;

            objState = null;
            // IsValid is set only on this full-parse path, never by FromDefault.
            IsValid = true;
            return this;
        }
        /// <summary>
        /// Reading balance here runs its getter, which can fill balanceRaw.free and reads
        /// Game.Instance, so building this string has those side effects.
        /// </summary>
        public override string ToString()
        {
            return (new StringBuilder(boatState != null ? boatState.ToString() : "No boat state")
                .AppendFormat(" | {0}", balance.ToString())
                .AppendFormat(" | partnerCode : {0}", (partnerCode != null && partnerCode.Length > 0 ? partnerCode : "none"))
                .AppendFormat(" | leg : {0}", (leg != null ? leg.ToString() : "none"))
                ).ToString();
        }
    }

    /// <summary>
    /// Response to an option purchase; it holds the balance returned after the buy.
    /// </summary>
    public class ResponseBuyOption : ResponseBase<ResponseBuyOption>
    {
        public DataBalance newBalance;
        
        public ResponseBuyOption() : base("scriptData", true)
        {
        }

        public override ResponseBuyOption FromDefault()
        {
            UnityEngine.Debug.LogWarning("ResponseGetUserBuyOption FromDefault");
            return this;
        }

        public override ResponseBuyOption FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // Reset before any check, so a failed response leaves a default balance instead of a
            // stale one.
            newBalance = default(DataBalance);
            // A response without "balance" counts as a failure, even when CheckRC passes.
            if (!CheckRC(dictRoot) || !dictRoot.ContainsKey("balance"))
                return FromDefault();

            if (dictRoot.ContainsKey("balance"))
            {
                newBalance.FromJsonDict(dictRoot["balance"] as Dictionary<string, object>
                );
            }

            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            return (newBalance + "\n");
        }
    }
    
}
