/*
 * Make-team-coach reply type whose parsing and result checks all come from ResponseBase.
 */
namespace Services.GameSparks
{
	public class ResponseMakeTeamCoach : ResponseBase<ResponseMakeTeamCoach>
	{
		public ResponseMakeTeamCoach()
			: base("scriptData", true)
		{
		}
	}
}
