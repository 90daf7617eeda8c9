/*
 * Turns one decoded chat message dictionary into a value holding a timestamp in seconds, the
 * sender, the text and an optional system message, and prints it for logs. A message counts as
 * null when no sender was read.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GameSparks.Core;

public struct SocialConversationStruct
{
	public bool IsNull { get { return sender == null; } }

	public long ts;
	public string sender;
	public string text;
	public SystemMessage SystemMessage;

	////------------------------------------------------------------
	public SocialConversationStruct FromDefault()
	{
		ts = 0;
		sender = null;
		text = null;
		SystemMessage = null;
		return this;
	}
	////------------------------------------------------------------
	public SocialConversationStruct FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (dictRoot == null)
		{
			return FromDefault();
		}

		object oTmp;

		// A missing or unparsable ts gives 0. The division that follows truncates, so 1999
		// milliseconds becomes 1 second.
		if (!dictRoot.TryGetValue("ts", out oTmp) || oTmp == null || !long.TryParse(oTmp.ToString(), out ts))
		{
			ts = 0;
		}
		// Convert millisec to sec::
		ts = ts / 1000;

		sender			= dictRoot.TryGetValue("sender",	out oTmp) && oTmp != null ? oTmp.ToString() : null;
		text			= dictRoot.TryGetValue("text",		out oTmp) && oTmp != null ? oTmp.ToString() : null;
		// The system key is parsed only as a nested dictionary, so a value of any other kind
		// reaches SystemMessage.FromJsonDict as null.
		SystemMessage	= dictRoot.TryGetValue("system",	out oTmp) && oTmp != null ? new SystemMessage().FromJsonDict(oTmp as Dictionary<string, object>) : null;

		return this;
	}
	////------------------------------------------------------------
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder("SocialConversationStruct: ");
		if (IsNull)
		{
			sb.Append(" [NULL] ");
		}
		else
		{
			sb.Append("ts: ").Append(ts).Append(
				", sender: ").Append(sender).Append(
				", text: ").Append(text).AppendFormat(
				", system: {0}", SystemMessage != null ? SystemMessage.ToString() : null);
		}
		return sb.ToString();
	}
	////------------------------------------------------------------
}
