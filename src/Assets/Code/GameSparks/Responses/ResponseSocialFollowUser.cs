/*
 * Parses the reply to following a user into one DataBoatState, whose id is rebuilt from the boat's
 * userId and a race and leg number. Race and leg come from the reply's key object when both parse.
 * Otherwise they come from the current in-game race, and failing that they are 0 and 1.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseSocialFollowUser : ResponseBase<ResponseSocialFollowUser>
	{
		public List<DataBoatState> BoatStates = new List<DataBoatState>();

		public ResponseSocialFollowUser() : base("scriptData", true)
		{
		}

		public override ResponseSocialFollowUser FromDefault()
		{
			// The existing list is reused by clearing it, so anything holding a reference to the
			// list sees it emptied.
			if (BoatStates == null)
			{
				BoatStates = new List<DataBoatState>();
			}
			else
			{
				BoatStates.Clear();
			}

			return this;
		}

		public override ResponseSocialFollowUser FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			object tmp;

			int raceId = 0;
			int legNum = 1;
			bool isOK = false;

			if (dictRoot.TryGetValue("key", out tmp))
			{
				Dictionary<string, object> keyDict = tmp as Dictionary<string, object>;
				// Both values are parsed as floats and truncated, so "3.0" or 3.7 gives 3. If
				// either key is missing or unparsable, both values fall back.
				if (keyDict != null &&
					keyDict.TryGetValue("race_Id", out tmp) &&
					tmp != null && float.TryParse(tmp.ToString(), out float _true_raceId) &&
					keyDict.TryGetValue("leg_num", out tmp) &&
					tmp != null && float.TryParse(tmp.ToString(), out float _true_legNum))
				{
					raceId = (int) _true_raceId;
					legNum = (int) _true_legNum;
					isOK = true;
				}
			}

			if (isOK == false)
			{
				Game game = Game.Instance;
				FSM fsm = game != null ? game.FSM : null;
				StateInGame currStateInGame = fsm != null ? fsm.CurrState as StateInGame : null;

				raceId = currStateInGame != null && currStateInGame.EnterRaceData != null ? currStateInGame.EnterRaceData.RaceId : 0;
				legNum = currStateInGame != null && currStateInGame.EnterRaceData != null ? currStateInGame.EnterRaceData.LegNum : 1;
			}

			BoatStates = new List<DataBoatState>();

			Dictionary<string, object> boatDict = dictRoot.ContainsKey("boat") ? dictRoot["boat"] as Dictionary<string, object> : null;
			if (boatDict == null)
			{
				return FromDefault();
			}

			// A boat with a missing or empty userId fails the whole reply, because the id cannot
			// be rebuilt without it.
			if (boatDict.TryGetValue("userId", out tmp) == false ||
				tmp == null ||
				tmp.ToString().Length == 0)
			{
				return FromDefault();
			}

			DataBoatState bs = new DataBoatState();
			bs.FromJsonDict(boatDict);
			bs._id = new _Id(tmp.ToString(), raceId, legNum);
			BoatStates.Add(bs);

			IsValid = true;
			tmp = null;
			return this;
		}
	}
}
