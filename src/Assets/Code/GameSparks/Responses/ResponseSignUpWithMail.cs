/*
 * Parses a mail sign-up reply. An overload can skip the result-code check, while the standard
 * entry point always performs it.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	[System.Serializable]
	public class ResponseSignUpWithMail : ResponseBase<ResponseSignUpWithMail>
	{
		public ResponseSignUpWithMail()
			: base("scriptData", true)
		{
		}

		////------------------------------------------------------------
		#region overrides
		public override ResponseSignUpWithMail FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
		{
			return FromEventResponse(eventResponse, shouldCheckRC: true);
		}
		////------------------------------------------------------------
		private ResponseSignUpWithMail FromJsonDict(Dictionary<string, object> dictionary, bool shouldCheckRC)
		{
			if (shouldCheckRC)
			{
				if (CheckRC(dictionary) == false)
				{
					return FromDefault();
				}
			}
			else
			{
				RCError.MainType = GameSparksResponseError.TypeMain.NONE;
				RCError.Type = GameSparksResponseError.TypeSub.OK;
			}

			IsValid = true;
			return this;
		}

		////------------------------------------------------------------
		#endregion
		////------------------------------------------------------------
		public ResponseSignUpWithMail FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse, bool shouldCheckRC)
		{
			if (!CheckResponse(eventResponse))
			{
				// A response that fails CheckResponse returns this instance unparsed, without
				// calling FromDefault and without setting IsValid.
				return this;
			}

			return FromJsonDict(_GetRootFromEventResponse(eventResponse) as Dictionary<string, object>, shouldCheckRC);
		}
		////------------------------------------------------------------

	}
}
