/*
 * Reads the unread message count from the reply's "nb" value into NumMessage. When the result code
 * fails, it logs a warning and zeroes the count. ToString prints the count.
 */
using System.Collections.Generic;
using System.Text;

using Services.GameSparks;

using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseSocialGetNbUnread : ResponseBase<ResponseSocialGetNbUnread>
	{
		public int NumMessage;

		#region constructor - destructor
		public ResponseSocialGetNbUnread()
			: base("scriptData", true)
		{
		}
		#endregion
		////------------------------------------------------------------
		////------------------------------------------------------------
		#region overrides
		////------------------------------------------------------------
		public override ResponseSocialGetNbUnread FromDefault()
		{
			Debug.LogWarning("ResponseSocialGetNbUnread FromDefault");
			NumMessage = 0;
			return this;
		}
		////------------------------------------------------------------
		public override ResponseSocialGetNbUnread FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			// Without an nb key, NumMessage keeps its earlier value. With an nb value that is null
			// or not an integer, such as "2.5", it becomes 0.
			if (dictRoot.ContainsKey("nb"))
			{
				object oTmp;
				if (!dictRoot.TryGetValue("nb", out oTmp) || oTmp == null || !int.TryParse(oTmp.ToString(), out NumMessage))
				{
					NumMessage = 0;
				}
			}

			// The reply counts as valid whether or not nb was present.
			IsValid = true;
			return this;
		}
		////------------------------------------------------------------
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("NbUnread: ");

			sb.Append(NumMessage);

			return sb.ToString();
		} // ToString()
		////------------------------------------------------------------
		#endregion    // overrides
	}
}
