namespace Services.GameSparks
{
	/// <summary>
	/// Message sent to a player (Social_SendMessage) or to the team chat (Team_MessageSend): RC only.
	/// </summary>
	public class ResponseSocialSendConversation : ResponseBase<ResponseSocialSendConversation>
	{
		public ResponseSocialSendConversation() : base("scriptData", true)
		{
		}
	}
}
