/*
 * Reads a player's social profile from a decoded JSON dictionary and accepts the id and the
 * country in more than one shape. The id comes from "id", then from "_id", and if that holds a
 * nested object its "$oid" entry is used. The country comes from the top level or from scriptData.
 * ToString prints the profile, or [NULL] when no id was found.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GameSparks.Core;

public struct SocialInfoPlayer
{
	public bool IsNull { get { return _id == null; } }

	public string _id;
	public string displayName;
	public string userName;
	public string avatarPict;
	public string gravatarHash;
	public long timestamp;
	public string country;
	public int unreadNb;

	////------------------------------------------------------------
	public SocialInfoPlayer FromDefault()
	{
		_id = null;
		displayName = null;
		userName = null;
		// The avatar picture defaults to the string "default" rather than null. This also happens
		// whenever the reply has no avatar or no pict.
		avatarPict = "default";
		gravatarHash = null;
		timestamp = 0;
		country = null;
		unreadNb = 0;
		return this;
	}
	////------------------------------------------------------------
	public SocialInfoPlayer FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (dictRoot == null)
		{
			return FromDefault();
		}

		object oTmp;

		_id = dictRoot.TryGetValue("id", out oTmp) && oTmp != null ? oTmp.ToString() : null;

		if (_id == null)
		{
			_id = dictRoot.TryGetValue("_id", out oTmp) && oTmp != null ? oTmp.ToString() : null;
		}

		// Calling ToString on a nested dictionary yields its type name. This text test therefore
		// detects an _id sent as an object such as {"$oid": ...} and replaces it with the inner
		// value.
		if (_id != null && _id.Contains("System.Collections.Generic.Dictionary"))
		{
			object tmp;
			dictRoot.TryGetValue("_id", out tmp);
			_id = (tmp as Dictionary<string, object>).TryGetValue("$oid", out oTmp) && oTmp != null ? oTmp.ToString() : null;
		}

		displayName		= dictRoot.TryGetValue("displayName",	out oTmp) && oTmp != null ? oTmp.ToString() : null;
		userName		= dictRoot.TryGetValue("userName",		out oTmp) && oTmp != null ? oTmp.ToString() : null;

		Dictionary<string, object> avatar = dictRoot.TryGetValue("avatar", out oTmp) && oTmp != null ? oTmp as Dictionary<string, object> : null;
		if (avatar != null)
		{
			avatarPict = avatar.TryGetValue("pict", out oTmp) && oTmp != null ? oTmp.ToString() : "default";
			gravatarHash = avatar.TryGetValue("gravatarHash", out oTmp) && oTmp != null ? oTmp.ToString() : null;
		}
		else
		{
			// Without an avatar only avatarPict is reset. gravatarHash keeps the value the struct
			// already held, as do timestamp and unreadNb, which FromJsonDict never sets.
			avatarPict = "default";
		}

		country = dictRoot.TryGetValue("country", out oTmp) && oTmp != null ? oTmp.ToString() : null;

		if (country == null && dictRoot.ContainsKey("scriptData"))
		{
			object tmp;
			dictRoot.TryGetValue("scriptData", out tmp);
			country = (tmp as Dictionary<string, object>).TryGetValue("country", out oTmp) && oTmp != null ? oTmp.ToString() : null;
		}

		return this;
	}
	////------------------------------------------------------------
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder("SocialInfoPlayer: ");
		if (IsNull)
		{
			sb.Append(" [NULL] ");
		}
		else
		{
			sb.Append(
				"id: ").Append(_id).Append(
				", displayName: ").Append(displayName).Append(
				", userName: ").Append(userName).Append(
				", hash: ").Append(gravatarHash).Append(
				", country: ").Append(country);
		}
		return sb.ToString();
	}
	////------------------------------------------------------------
}
