/*
 * Modify-team reply type that adds no fields and leaves all parsing to ResponseBase.
 */
namespace Services.GameSparks
{
	public class ResponseModifyTeam : ResponseBase<ResponseModifyTeam>
	{
		////------------------------------------------------------------
		#region constructor - destructor
		public ResponseModifyTeam()
			: base("scriptData", true)
		{
		}
		#endregion
	}
}
