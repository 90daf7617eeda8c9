namespace Services.GameSparks
{
	/// <summary>
	/// One leg of the player's race history (LegHistory): a value left null was not sent.
	/// </summary>
	public struct RaceHistoryStruct
	{
		public int? raceId;
		public int? legNum;
		public string legName;
		public long? ts;
		public int? rank;
		public int? nbPlayers;
		public int? priceLevel;
		public long? time;
		public int? vsrPoints;
		public bool? vro2;
		public bool? multiLeg;
	}
}
