/// <summary>
/// Kind of a system chat message, as the server names it in "msg":
/// a player followed the other one, or invited the other one to a race leg.
/// </summary>
public enum SystemMessageType
{
	SocialMsgFollowed,
	SocialMsgInvitedToRace,
}
