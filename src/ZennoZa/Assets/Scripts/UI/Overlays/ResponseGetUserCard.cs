using System;
using System.Collections.Generic;

namespace Services.GameSparks
{
	/// <summary>
	/// A player's card (User_GetCard): who the player is (name, country, avatar, VSR, links),
	/// what kind of boat (type: normal, real, pilotBoat, top, certified, champion, sponsor)
	/// and, in a leg, where and how the boat sails. A value left null was not sent.
	/// Also built from a boat state, for boats whose card is not asked for (real boats).
	/// </summary>
	public class ResponseGetUserCard : ResponseBase<ResponseGetUserCard>
	{
		public string Id;
		public bool isMe;

		// player
		public string displayName;
		public string country;
		public string gravatarHash;
		public string avatarPict = "default";
		public VSRProgress VSR;
		public string websiteURL;
		public string facebookURL;
		public string twitterURL;

		// boat
		public string type;
		public string state;
		public BoatInfos boatInfo;
		public string branding;
		public string realBoatName;
		public string realSkipperName;
		public string realSkipperCountry;
		public int pilotBoatCredits;

		// in the leg
		public int? raceId;
		public int? legNum;
		public int? rank;
		public Pos? pos;
		public float? heading;
		public float? twa;
		public float? tws;
		public float? speed;
		public Constants.SailsId sail;
		public float? distanceToEnd;
		public float? distanceFromStart;
		public long? legStartDate;
		public long? startDate;
		public long lastCalcDate;

		public ResponseGetUserCard() : base("scriptData", true)
		{
		}

		public override ResponseGetUserCard FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			object o;
			Dictionary<string, object> card = dictRoot.TryGetValue("res", out o) ? o as Dictionary<string, object> : null;
			if (card == null)
			{
				return FromDefault();
			}

			Id = _GetString(card, "_id") ?? Id;
			displayName = _GetString(card, "displayName");
			country = _GetString(card, "country");
			Dictionary<string, object> avatar = card.TryGetValue("avatar", out o) ? o as Dictionary<string, object> : null;
			gravatarHash = avatar != null ? _GetString(avatar, "gravatarHash") : null;
			avatarPict = (avatar != null ? _GetString(avatar, "pict") : null) ?? "default";
			Dictionary<string, object> vsr = card.TryGetValue("vsr", out o) ? o as Dictionary<string, object> : null;
			VSR.FromJsonDict(vsr != null && vsr.TryGetValue("current", out o) ? o as Dictionary<string, object> : null);
			websiteURL = _GetString(card, "websiteURL");
			facebookURL = _GetString(card, "facebookURL");
			twitterURL = _GetString(card, "twitterURL");

			type = _GetString(card, "type") ?? "normal";
			state = _GetString(card, "state");
			if (card.TryGetValue("boat", out o) && o is Dictionary<string, object>)
			{
				boatInfo.FromJsonDict(o as Dictionary<string, object>);
			}
			else
			{
				boatInfo.FromDefault();
			}
			branding = _GetString(card, "branding");
			realBoatName = _GetString(card, "realBoatName");
			realSkipperName = _GetString(card, "realSkipperName");
			realSkipperCountry = _GetString(card, "realSkipperCountry");
			pilotBoatCredits = (int)(_GetFloat(card, "pilotBoatCredits") ?? 0);

			rank = (int?)_GetFloat(card, "rank");
			pos = card.TryGetValue("pos", out o) ? new Pos().FromJsonDict(o as Dictionary<string, object>) : null;
			heading = _GetFloat(card, "heading");
			twa = _GetFloat(card, "twa");
			tws = _GetFloat(card, "tws");
			speed = _GetFloat(card, "speed");
			float? sailId = _GetFloat(card, "sail");
			sail = sailId.HasValue && sailId.Value >= 1 ? (Constants.SailsId)(int)sailId.Value : Constants.SailsId.Jib;
			distanceToEnd = _GetFloat(card, "distanceToEnd");
			distanceFromStart = _GetFloat(card, "distanceFromStart");
			legStartDate = _GetLong(card, "legStartDate");
			startDate = _GetLong(card, "startDate");
			lastCalcDate = _GetLong(card, "lastCalcDate") ?? 0;

			IsValid = true;
			return this;
		}

		/// <summary> Card of a boat known by its state only </summary>
		public ResponseGetUserCard FromBoatState(DataBoatState boatState)
		{
			if (boatState == null)
			{
				return FromDefault();
			}

			Id = boatState._id.user_id;
			raceId = boatState._id.race_id;
			legNum = boatState._id.leg_num;
			displayName = boatState.displayName;
			type = boatState.type;
			state = boatState.state.ToString();
			boatInfo = boatState.boat;
			realBoatName = boatState.realBoatName;
			realSkipperName = boatState.realSkipperName;
			realSkipperCountry = boatState.realSkipperCountry;
			websiteURL = boatState.websiteURL;
			facebookURL = boatState.facebookURL;
			twitterURL = boatState.twitterURL;
			rank = boatState.rank;
			pos = boatState.pos;
			heading = boatState.heading;
			twa = boatState.twa;
			tws = boatState.tws;
			speed = boatState.speedKnots;
			sail = boatState.sail;
			distanceToEnd = boatState.distanceToEnd;
			distanceFromStart = boatState.distanceFromStart;
			legStartDate = boatState.legStartDate;
			lastCalcDate = boatState.lastCalcDate;

			IsValid = true;
			return this;
		}

		/// <summary> Boat state of the card's boat, to show it like the boats of the race </summary>
		public DataBoatState ToBoatState()
		{
			DataBoatState boatState = new DataBoatState();
			boatState.FromDefault();

			boatState._id = new _Id(Id, raceId ?? 0, legNum ?? 1);
			boatState.displayName = displayName;
			boatState.type = type;
			StateInRace stateInRace;
			if (Enum.TryParse(state, out stateInRace))
			{
				boatState.state = stateInRace;
			}
			boatState.boat = boatInfo;
			boatState.realBoatName = realBoatName;
			boatState.realSkipperName = realSkipperName;
			boatState.realSkipperCountry = realSkipperCountry;
			boatState.websiteURL = websiteURL;
			boatState.facebookURL = facebookURL;
			boatState.twitterURL = twitterURL;
			boatState.rank = rank ?? 0;
			boatState.pos = pos ?? default(Pos);
			boatState.heading = heading ?? 0;
			boatState.twa = twa;
			boatState.tws = tws;
			boatState.speedKnots = speed ?? 0;
			boatState.sail = sail;
			boatState.distanceToEnd = distanceToEnd;
			boatState.distanceFromStart = distanceFromStart;
			boatState.legStartDate = legStartDate;
			boatState.lastCalcDate = lastCalcDate;
			return boatState;
		}

		private static string _GetString(Dictionary<string, object> dict, string key)
		{
			object o;
			return dict.TryGetValue(key, out o) && o != null ? o.ToString() : null;
		}

		private static float? _GetFloat(Dictionary<string, object> dict, string key)
		{
			object o;
			float value;
			return dict.TryGetValue(key, out o) && o != null && float.TryParse(o.ToString(), out value) ? value : (float?)null;
		}

		private static long? _GetLong(Dictionary<string, object> dict, string key)
		{
			object o;
			long value;
			return dict.TryGetValue(key, out o) && o != null && long.TryParse(o.ToString(), out value) ? value : (long?)null;
		}
	}
}
