namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseDisbandTeam : ResponseBase<ResponseDisbandTeam>
    {
        public ResponseDisbandTeam() : base("scriptData")
        {

        }


    }

}
