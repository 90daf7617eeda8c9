/*
 * Leave-team reply type whose parsing and checks all come from ResponseBase.
 */
namespace Services.GameSparks
{
	public class ResponseLeaveTeam : ResponseBase<ResponseLeaveTeam>
	{
		public ResponseLeaveTeam()
			: base("scriptData", true)
		{
		}
	}
}
