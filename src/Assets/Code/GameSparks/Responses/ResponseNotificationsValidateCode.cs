/*
 * Parses a validate-code reply. After the result-code check, a present balance object is loaded
 * into balance through FromJsonDictNoCheck with the arguments -1 and 0. When the object is absent,
 * balance is reset with FromDefault(-1, 0).
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseNotificationsValidateCode : ResponseBase<ResponseNotificationsValidateCode>
	{
		public DataBalance balance;

		public ResponseNotificationsValidateCode() :
			base("scriptData", true)
		{
		}

		public override ResponseNotificationsValidateCode FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			object obj = null;
			if (dictRoot.TryGetValue("balance", out obj))
			{
				balance.FromJsonDictNoCheck(obj as Dictionary<string, object>, -1, 0);
			}
			else
			{
				balance.FromDefault(-1, 0);
			}

			IsValid = true;
			return this;
		}
	}
}
