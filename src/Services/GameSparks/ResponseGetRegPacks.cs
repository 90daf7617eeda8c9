/*
 * Parses registration-pack status: the next registration pack time, a Timer built from it, a
 * remain count, the cards of the pack and nbRandom. Missing or unparsable numbers become 0.
 * FromDefault, used when CheckRC fails, sets NextRegPackTime and remain to -1 instead, so a failed
 * response can be told apart from zero values.
 */
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;
using GameSparks.Api.Requests;
using UnityEngine;

namespace Services.GameSparks
{
    //
    // registration packs Reponse
    //
    public class ResponseGetRegPacks : ResponseBase<ResponseGetRegPacks>
		{

        public long NextRegPackTime;
        public Timer RegTimer;

        public long remain;

        public DataCardDeck packCards;

        public int nbRandom;




        public ResponseGetRegPacks() : base("scriptData", true) { }

        public override ResponseGetRegPacks FromDefault()
        {
            NextRegPackTime = -1;
            remain = -1;
            packCards = default(DataCardDeck);
			return this;
		}

        public override ResponseGetRegPacks FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            object tmp;

            // NextRegPackTime
            if (!dictRoot.TryGetValue("NextRegPackTime", out tmp) || tmp == null || !long.TryParse(tmp.ToString(), out NextRegPackTime))
                NextRegPackTime = 0;


            // Built after NextRegPackTime is parsed, so it receives the parsed value or the
            // fallback 0.
            RegTimer = new Timer(NextRegPackTime, true);
            
            // remain
            if (!dictRoot.TryGetValue("remain", out tmp) || tmp == null || !long.TryParse(tmp.ToString(), out remain))
                remain = 0;

            // Reset first so cards from an earlier response do not carry over when "packCards" is
            // absent.
            packCards = default(DataCardDeck);
            if (dictRoot.ContainsKey("packCards"))
            {
                packCards.FromJsonList(dictRoot["packCards"] as List<object>);
            }


            // nbRandom
            if (!dictRoot.TryGetValue("nbRandom", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out nbRandom))
                nbRandom = 0;

            tmp = null;
            IsValid = true;
            return this;
        }
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("RegPack : ").Append(" RegTimer: ").Append(RegTimer).Append(" remain: ")
                .Append(remain).Append(" nbRandom: ").Append(nbRandom).Append(" , Pack: ").Append(packCards);

            return builder.ToString();
        }
    }
}
