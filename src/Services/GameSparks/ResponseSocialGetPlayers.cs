using System.Collections.Generic;

namespace Services.GameSparks
{
	/// <summary>
	/// Players of one social list (Social_GetPlayers: followed, followers, blocked, unread)
	/// or found by a name search (User_Search).
	/// </summary>
	public class ResponseSocialGetPlayers : ResponseBase<ResponseSocialGetPlayers>
	{
		public List<SocialInfoPlayer> res = new List<SocialInfoPlayer>();

		public ResponseSocialGetPlayers() : base("scriptData", true)
		{
		}

		public override ResponseSocialGetPlayers FromDefault()
		{
			res = new List<SocialInfoPlayer>();
			return this;
		}

		public override ResponseSocialGetPlayers FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			res = new List<SocialInfoPlayer>();
			object obj;
			List<object> players = dictRoot.TryGetValue("res", out obj) ? obj as List<object> : null;
			if (players != null)
			{
				foreach (object player in players)
				{
					Dictionary<string, object> dictPlayer = player as Dictionary<string, object>;
					if (dictPlayer != null)
					{
						SocialInfoPlayer info = new SocialInfoPlayer().FromJsonDict(dictPlayer);
						if (!info.IsNull)
						{
							res.Add(info);
						}
					}
				}
			}

			IsValid = true;
			return this;
		}
	}
}
