/*
 * Parses a chat conversation list response into a list of SocialInfoPlayer entries, one for each
 * conversation that carries a "player" dictionary. FromJsonDict first passes the root to CheckRC,
 * and on false it returns through FromDefault, which only logs a warning and leaves res and
 * IsValid as they were. Otherwise res is rebuilt from scratch. Each player is filled by
 * SocialInfoPlayer.FromJsonDict and then given an unread flag and a timestamp taken from the
 * conversation itself, and IsValid is set even when no conversations are present.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Services.GameSparks
{
    // GameSparks Script responses
    // DataGen script


    public class ResponseChatGetConversationList : ResponseBase<ResponseChatGetConversationList>
    {
        public List<SocialInfoPlayer> res;

        public ResponseChatGetConversationList() : base("scriptData")
        {

        }

        public override ResponseChatGetConversationList FromDefault()
        {
            Debug.LogWarning("ResponseChatGetConversationList FromDefault");
            return this;
        }

        public override ResponseChatGetConversationList FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            // Recreated on every parse that passes CheckRC, so entries from an earlier response do
            // not accumulate.
            res = new List<SocialInfoPlayer>();

            if (dictRoot.ContainsKey("conversations"))
            {
                List<object> listConversations = dictRoot["conversations"] as List<object>;

                if (listConversations != null && listConversations.Count > 0)
                {
                    foreach (object obj in listConversations)
                    {
                        Dictionary<string, object> dictConversations = obj as Dictionary<string, object>;

                        // A conversation without a dictionary-typed "player" entry is dropped
                        // without any log.
                        if (dictConversations != null && dictConversations.ContainsKey("player") && dictConversations["player"] is Dictionary<string, object>)
                        {
                            SocialInfoPlayer player = new SocialInfoPlayer().FromJsonDict(dictConversations["player"] as Dictionary<string, object>);
                            if (dictConversations.ContainsKey("unread"))
                            {
                                object objUnread;
                                bool unread = false;
                                if (!dictConversations.TryGetValue("unread", out objUnread) || objUnread == null || !bool.TryParse(objUnread.ToString(), out unread))
                                    unread = false;
                                // The server value is a boolean, so unreadNb is only ever 0 or 1
                                // here; a missing or unparsable value counts as read.
                                player.unreadNb = unread ? 1 : 0;
                            }
                            if (dictConversations.ContainsKey("timestamp"))
                            {
                                object objTimestamp;
                                long timestamp = -1;
                                if (!dictConversations.TryGetValue("timestamp", out objTimestamp) || objTimestamp == null || !long.TryParse(objTimestamp.ToString(), out timestamp))
                                    timestamp = 0;
                                // Converted from milliseconds to seconds by integer division, so
                                // 1500 becomes 1; an unparsable value ends up as 0.
                                player.timestamp = timestamp / 1000;
                            }
                            res.Add(player);

                        }

                    }
                }
            }


            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("ChatConversationList: ");
            if (res != null) foreach (SocialInfoPlayer info in res)
            {
                builder.Append("-- " + info);
            }
            return builder?.ToString();
        }


    }

}
