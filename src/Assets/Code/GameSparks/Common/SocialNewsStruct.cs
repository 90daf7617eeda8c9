/*
 * Converts one decoded news entry into a value holding a timestamp in seconds, the text, an
 * optional title and image, and a Unity colour. The message may be a plain string or a nested
 * object with text, title and image. The colour comes from a "#RRGGBB" string and is white
 * otherwise. An entry counts as null when no message text was read.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GameSparks.Core;

using UnityEngine;

public struct SocialNewsStruct
{
	public bool IsNull { get { return msg == null; } }

	public long ts;
	public string title;
	public string msg;
	public Color color;
	public string image;

	////------------------------------------------------------------
	public SocialNewsStruct FromDefault()
	{
		ts = 0;
		title = null;
		msg = null;
		color = Color.white;
		image = null;
		return this;
	} // FromDefault()
	////------------------------------------------------------------
	public SocialNewsStruct FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (dictRoot == null)
		{
			return FromDefault();
		}

		object oTmp;
		// A missing or unparsable ts gives 0, and the division that follows turns milliseconds
		// into whole seconds.
		if (!dictRoot.TryGetValue("ts", out oTmp) || oTmp == null || !long.TryParse(oTmp.ToString(), out ts))
		{			
			ts = 0;
		}
		// Convert millisec to sec::
		ts = ts / 1000;

		msg = dictRoot.TryGetValue("msg", out oTmp) && oTmp != null ? oTmp.ToString() : null;
		// A nested msg object prints as its dictionary type name, which is how this branch is
		// chosen. Title and image are set only here and otherwise keep their earlier values.
		if (msg != null && msg.Contains("System.Collections.Generic.Dictionary"))
		{
			object tmp;
			dictRoot.TryGetValue("msg", out tmp);

			msg = (tmp as Dictionary<string, object>).TryGetValue("text", out oTmp) && oTmp != null ? oTmp.ToString() : null;
			title = (tmp as Dictionary<string, object>).TryGetValue("title", out oTmp) && oTmp != null ? oTmp.ToString() : null;
			image = (tmp as Dictionary<string, object>).TryGetValue("image", out oTmp) && oTmp != null ? oTmp.ToString() : null;
		}

		string sColorHex = dictRoot.TryGetValue("color", out oTmp) && oTmp != null ? oTmp.ToString() : null;
		if (sColorHex != null && sColorHex.StartsWith("#"))
		{
			// Reads two hex digits per channel after the '#'. For "#FF8000" the channels are 255,
			// 128 and 0, each divided by 256, giving about 0.996, 0.5 and 0.
			string sHexRed = sColorHex.Substring(1, 2);
			string sHexGreen = sColorHex.Substring(3, 2);
			string sHexBlue = sColorHex.Substring(5, 2);
			color = new Color(
				Convert.ToInt32(sHexRed, 16) / 256.0f,
				Convert.ToInt32(sHexGreen, 16) / 256.0f,
				Convert.ToInt32(sHexBlue, 16) / 256.0f);
		}
		else
		{
			color = Color.white;
		}

		return this;
	} // FromJsonDict()
	////------------------------------------------------------------
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder("SocialNewsStruct: ");
		if (IsNull)
		{
			sb.Append(" [NULL] ");
		}
		else
		{
			sb.Append("ts: ").Append(ts).Append(
				", title: ").Append(title).Append(
				", msg: ").Append(msg).Append(
				", color: ").Append(color);
		}
		return sb.ToString();
	} // ToString()
	////------------------------------------------------------------
}
