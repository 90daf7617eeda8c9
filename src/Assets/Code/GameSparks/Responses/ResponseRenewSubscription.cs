/*
 * Handles a subscription renewal reply. It replaces the global player's userSettings with those in
 * the reply's script data and applies them at once. IsValid is set only when both checks pass and
 * script data is present.
 */
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseRenewSubscription : ResponseBase<ResponseRenewSubscription>
	{
		public ResponseRenewSubscription()
			: base("scriptData", true)
		{
		}

		public override ResponseRenewSubscription FromEventResponse(GSTypedResponse eventResponse)
		{
			if (!CheckResponse(eventResponse))
			{
				return FromDefault();
			}

			if (!CheckRC(eventResponse))
			{
				return FromDefault();
			}

			if (eventResponse.ScriptData != null)
			{
				Game.Instance.PlayerDetails.userSettings = new DataPlayerDetails.UserSettings().FromGSData(eventResponse.ScriptData.GetGSData("userSettings"), false);
				Game.Instance.PlayerDetails.userSettings.Apply();

				IsValid = true;
				return this;
			}
			return FromDefault();
		}
	}
}
