namespace Services.GameSparks
{
    // One past leg of the player's history (Game_GetLegHistory "res"); a value is null when the server sent none
    public struct RaceHistoryStruct
    {
        public int? raceId;
        public int? legNum;
        public string legName;
        public long? ts;            // leg date, ms
        public int? rank;           // above nbPlayers: disqualified
        public int? nbPlayers;
        public int? priceLevel;
        public long? time;          // race time, ms
        public int? vsrPoints;      // VSR points won or lost
        public bool? vro2;
        public bool? multiLeg;
    }
}
