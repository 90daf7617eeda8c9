/*
 * Parses a join-team reply. After the result-code check, the teamInfos object must exist and parse
 * into TeamBasicData. Otherwise TeamData is reset to null and IsValid is not set.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseJoinTeam : ResponseBase<ResponseJoinTeam>
	{
		public TeamBasicData TeamData;

		public ResponseJoinTeam()
			: base("scriptData", true)
		{
		}

		public override ResponseJoinTeam FromDefault()
		{
			TeamData = null;
			return this;
		}

		public override ResponseJoinTeam FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			string attributeName = "teamInfos";
			if (dictRoot.ContainsKey(attributeName) == false ||
				(TeamData = new TeamBasicData()).FromJsonDict(dictRoot[attributeName] as Dictionary<string, object>) == false)
			{
				return FromDefault();
			}

			IsValid = true;
			return this;
		}
	}
}
