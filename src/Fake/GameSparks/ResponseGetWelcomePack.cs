namespace Services.GameSparks
{
    // Game_WelcomePack response: the race's welcome pack is claimed (RC only,
    // the cards are the boat state's welcomePack)
    public class ResponseGetWelcomePack : ResponseBase<ResponseGetWelcomePack>
    {
        public ResponseGetWelcomePack() : base("scriptData")
        {
        }
    }
}
