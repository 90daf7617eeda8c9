namespace Services.GameSparks
{
	/// <summary>
	/// Invitation of a player to a leg (Social_InviteToLeg): RC only ("already invited" is an RC error).
	/// </summary>
	public class ResponseInviteToLeg : ResponseBase<ResponseInviteToLeg>
	{
		public ResponseInviteToLeg() : base("scriptData", true)
		{
		}
	}
}
