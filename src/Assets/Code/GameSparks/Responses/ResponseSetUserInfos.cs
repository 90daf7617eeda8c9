/*
 * After a passing result code, copies the country from PlayerManager's user infos into the game's
 * PlayerDetails. When the two values differ, it raises OnUserDetailsLoaded.
 */
using System.Collections.Generic;

using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    [System.Serializable]
    public class ResponseSetUserInfos : ResponseBase<ResponseSetUserInfos>
    {
        public ResponseSetUserInfos() : base("scriptData", true)
        {
        }

		public override ResponseSetUserInfos FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			Game gameInstance = Game.Instance;
			if (gameInstance != null)
			{
				PlayerManager pManager = gameInstance.PlayerManager;
				DataPlayerDetails pDetails = gameInstance.PlayerDetails;

				if (pDetails != null && pManager != null)
				{ 
					string pDetailsCountry = pDetails.country;
					string pManagerCountry = pManager.UserInfos.personal.country;
					// Copies when the details have no country or the manager has one. Details "FR"
					// with an empty manager value are kept, while an empty details value is
					// replaced even by null.
					if (string.IsNullOrEmpty(pDetailsCountry) || !string.IsNullOrEmpty(pManagerCountry))
					{
						if (pDetailsCountry != pManagerCountry)
						{
							gameInstance.PlayerDetails.country = gameInstance.PlayerManager.UserInfos.personal.country;
							GameSparksManager.OnUserDetailsLoaded.Invoke(gameInstance.PlayerDetails);
						}
					}
				}
			}

			IsValid = true;
			return this;
		}
    }
}
