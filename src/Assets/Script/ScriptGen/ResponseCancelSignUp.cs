namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseCancelSignUp : ResponseBase<ResponseCancelSignUp>
    {


        public ResponseCancelSignUp() : base("scriptData")
        {

        }


    }

}
