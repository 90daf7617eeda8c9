/*
 * Parses a conversation reply. The "res" object holds a "msgs" array, each dictionary of which
 * becomes a SocialConversationStruct, and an optional "blocked" flag. A failed result code logs a
 * warning and leaves res empty. A reply without res or msgs is still valid and has an empty list.
 */
using System.Collections.Generic;
using System.Text;

using Services.GameSparks;

using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseSocialGetConversation : ResponseBase<ResponseSocialGetConversation>
	{
		public List<SocialConversationStruct> res;
		public bool blocked;

		#region constructor - destructor
		public ResponseSocialGetConversation()
			: base("scriptData", true)
		{
		}
		#endregion
		////------------------------------------------------------------
		////------------------------------------------------------------
		#region overrides
		////------------------------------------------------------------
		public override ResponseSocialGetConversation FromDefault()
		{
			Debug.LogWarning("ResponseSocialGetConversation FromDefault");
			// blocked is not reset here, so it keeps any value from an earlier parse on this
			// instance.
			res = new List<SocialConversationStruct>();
			return this;
		}
		////------------------------------------------------------------
		public override ResponseSocialGetConversation FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			res = new List<SocialConversationStruct>();
			if (dictRoot.ContainsKey("res"))
			{
				Dictionary<string, object> msgBoxDict = dictRoot["res"] as Dictionary<string, object>;
				if (msgBoxDict != null && msgBoxDict.ContainsKey("msgs"))
				{
					List<object> list = msgBoxDict["msgs"] as List<object>;
					// Entries that are not dictionaries are skipped. Dictionaries without a sender
					// are still added, with IsNull true.
					if(list != null && list.Count > 0)
					{
						foreach (object msgEntry in list)
						{
							Dictionary<string, object> msgDict = msgEntry as Dictionary<string, object>;
							if (msgDict != null)
							{
								SocialConversationStruct sms = new SocialConversationStruct().FromJsonDict(msgDict);
								res.Add(sms);
							}
						}
					}
				}

				if (msgBoxDict != null && msgBoxDict.ContainsKey("blocked"))
				{
					// This is a direct cast, so the value must be a boxed bool. When the key is
					// absent, blocked keeps its previous value.
					blocked = (bool)msgBoxDict["blocked"];
				}
			}

			IsValid = true;
			return this;
		}
		////------------------------------------------------------------
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("SocialMsgList: ");

			foreach (SocialConversationStruct sms in res)
			{
				sb.Append("-- " + sms);
			}

			return sb.ToString();
		} // ToString()
		////------------------------------------------------------------
		#endregion    // overrides
	}
}
