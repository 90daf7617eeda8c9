/*
 * Refloat-boat reply type whose parsing and result checks all come from ResponseBase.
 */
namespace Services.GameSparks
{
	public class ResponseRefloatBoat : ResponseBase<ResponseRefloatBoat>
	{
		public ResponseRefloatBoat()
			: base("scriptData", true)
		{
		}
	}
}
