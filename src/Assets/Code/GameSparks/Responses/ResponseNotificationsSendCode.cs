/*
 * Parses a send-code reply in which only the result code matters. A passing check sets IsValid,
 * and a failing one returns the result of FromDefault.
 */
using GameSparks.Core;
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseNotificationsSendCode : ResponseBase<ResponseNotificationsSendCode>
	{
		public ResponseNotificationsSendCode() :
			base("scriptData", true)
		{
		}

		public override ResponseNotificationsSendCode FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			IsValid = true;
			return this;
		}
	}
}
