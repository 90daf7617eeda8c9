using System.Collections.Generic;
using GameSparks.Core;

namespace Services.GameSparks
{
    // Subscription receipt checked by the server; the player's settings it sends
    // back (subscription state) are applied
    public class ResponseVerifyReceiptSubscriptions : ResponseBase<ResponseVerifyReceiptSubscriptions>
    {
        public ResponseVerifyReceiptSubscriptions() : base("scriptData", true) { }

        public override ResponseVerifyReceiptSubscriptions FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }

            object tmp;
            Dictionary<string, object> settings;
            Game game = Game.Instance;
            if (dictRoot.TryGetValue("userSettings", out tmp) && (settings = tmp as Dictionary<string, object>) != null
                && game != null && game.PlayerDetails != null)
            {
                game.PlayerDetails.userSettings = new DataPlayerDetails.UserSettings().FromGSData(new GSData(settings), false);
                game.PlayerDetails.userSettings.Apply();
            }

            IsValid = true;
            return this;
        }
    }
}
