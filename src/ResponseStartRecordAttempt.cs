namespace Services.GameSparks
{
	/// <summary>
	/// Start of a record attempt (Game_StartAttempt): the server only answers its RC,
	/// the new boat state is fetched afterwards with GetBoatState.
	/// </summary>
	public class ResponseStartRecordAttempt : ResponseBase<ResponseStartRecordAttempt>
	{
		public ResponseStartRecordAttempt() : base("scriptData", true)
		{
		}
	}
}
