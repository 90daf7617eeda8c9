/*
 * Parses a news list reply. After the result-code check, each dictionary in the "res" array that
 * has a "msg" key becomes a SocialNewsStruct in res. A failed check leaves res as an empty list,
 * and ToString joins every entry for logging.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseNewsGetList : ResponseBase<ResponseNewsGetList>
	{
		public List<SocialNewsStruct> res;

		#region constructor - destructor
		public ResponseNewsGetList()
			: base("scriptData", true)
		{
		}
		#endregion
		////------------------------------------------------------------
		////------------------------------------------------------------
		#region overrides
		////------------------------------------------------------------
		public override ResponseNewsGetList FromDefault()
		{
			Debug.LogWarning("ResponseSocialGetConversation FromDefault");
			// res is always replaced by a new empty list, so callers can iterate it after a
			// failure.
			res = new List<SocialNewsStruct>();
			return this;
		}
		////------------------------------------------------------------
		public override ResponseNewsGetList FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			res = new List<SocialNewsStruct>();
			if (dictRoot.ContainsKey("res"))
			{
				// The res value is expected to be an array. Entries that are not dictionaries or
				// that lack msg are skipped. A reply without res still counts as valid and gives
				// an empty list.
				List<object> list = dictRoot["res"] as List<object>;
				foreach (object msgEntry in list)
				{
					Dictionary<string, object> msgDict = msgEntry as Dictionary<string, object>;
					if (msgDict != null && msgDict.ContainsKey("msg"))
					{
						SocialNewsStruct sns = new SocialNewsStruct().FromJsonDict(msgDict);
						res.Add(sns);
					}
				}
			}

			IsValid = true;
			return this;
		}
		////------------------------------------------------------------
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("SocialMsgList: ");

			foreach (SocialNewsStruct sns in res)
			{
				sb.Append("-- " + sns);
			}

			return sb.ToString();
		} // ToString()
		////------------------------------------------------------------
		#endregion    // overrides
	}
}
