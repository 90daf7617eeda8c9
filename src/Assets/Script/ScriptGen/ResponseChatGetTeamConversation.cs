/*
 * Parses a team chat history response into a list of TeamConversationStruct messages. Each message
 * dictionary supplies "when" (milliseconds, stored as seconds), "who", "whoId" and "text", and
 * absent or null entries become 0 or null. ResponseChatGetTeamConversation.FromJsonDict gates on
 * CheckRC, then rebuilds res. It adds one struct for each element of the "res" list that is a
 * dictionary and skips the other elements.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public struct TeamConversationStruct
{
    public long ts;
    public string senderName;
    public string senderId;
    public string text;
    /// <summary>
    /// Emptiness is judged by senderName alone, so a message that has text but no "who" entry is
    /// treated as null.
    /// </summary>
    public bool IsNull { get { return senderName == null; } }

    public TeamConversationStruct FromDefault()
    {
        ts = 0;
        senderName = null;
        senderId = null;
        text = null;

        return this;
    }

    public TeamConversationStruct FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return FromDefault();

        object obj;
        if (!dictRoot.TryGetValue("when", out obj) || obj == null || !(long.TryParse(obj.ToString(), out ts)))
        {
            ts = 0;
        }
        // Milliseconds are converted to seconds by integer division, so 1699 becomes 1; a parse
        // failure gives 0 before the division.
        ts /= 1000;
        senderName = dictRoot.TryGetValue("who", out obj) && obj != null ? obj.ToString() : null;
        senderId = dictRoot.TryGetValue("whoId", out obj) && obj != null ? obj.ToString() : null;
        text = dictRoot.TryGetValue("text", out obj) && obj != null ? obj.ToString() : null;

        // Returns a copy of this struct, which is what lets new
        // TeamConversationStruct().FromJsonDict(...) produce a filled value in one expression.
        return this;
    }


    public override string ToString()
    {
        StringBuilder builder = new StringBuilder("TeamConversationStruct: ");

        if (IsNull)
        {
            builder.Append(" [NULL] ");
        }
        else
        {
            builder
                .Append("ts: ").Append(ts)
                .Append(", sender name: ").Append(senderName)
                .Append(", sender id: ").Append(senderId)
                .Append(", text: ").Append(text);
        }
        return builder?.ToString();
    }
}

// GameSparks Script responses
// DataGen script

namespace Services.GameSparks
{
    public class ResponseChatGetTeamConversation : ResponseBase<ResponseChatGetTeamConversation>
    {
        public List<TeamConversationStruct> res;

        public ResponseChatGetTeamConversation() : base("scriptData")
        {

        }

        /// <summary>
        /// Only logs a warning; res and IsValid are left as they were after any earlier parse.
        /// </summary>
        public override ResponseChatGetTeamConversation FromDefault()
        {
            Debug.LogWarning("ResponseChatGetTeamConversation FromDefault");
            return this;
        }

        public override ResponseChatGetTeamConversation FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            res = new List<TeamConversationStruct>();

            if (dictRoot.ContainsKey("res"))
            {
                List<object> listConversations = dictRoot["res"] as List<object>;

                if (listConversations != null && listConversations.Count > 0)
                {
                    foreach (object obj in listConversations)
                    {
                        Dictionary<string, object> dictConversations = obj as Dictionary<string, object>;

                        if (dictConversations != null)
                        {
                            res.Add(new TeamConversationStruct().FromJsonDict(dictConversations));
                        }
                    }
                }
            }


            // Set whenever CheckRC passes, even if "res" was missing or empty.
            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("SocialMsgList: ");
            if (res != null) foreach (var item in res)
            {
                builder.Append("-- " + item);
            }
            return builder?.ToString();
        }


    }

}
