namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseBanTeamMember : ResponseBase<ResponseBanTeamMember>
    {


        public ResponseBanTeamMember() : base("scriptData")
        {

        }


    }

}
