/*
 * Parses the end-of-leg-preparation response into a leg description, a boat state and a free card
 * deck, and leaves raceData untouched. After CheckRC passes, the deck is reset and filled from
 * "freeCards". The leg is built from "leg", or set to null when that key is absent. The boat state
 * is kept only when its key exists and DataBoatState.FromJsonDict reports success.
 */
using System.Collections.Generic;
using System.Text;


namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseEndLegPrep : ResponseBase<ResponseEndLegPrep>
    {
        public LegInfos leg;
        public DataBoatState boatState;                                                // Boat info
        public EnterRaceData raceData;
        public DataCardDeck freeCardDeck = default(DataCardDeck);

        public ResponseEndLegPrep() : base("scriptData")
        {

        }


        public override ResponseEndLegPrep FromDefault()
        {
            return this;
        }


        public override ResponseEndLegPrep FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            freeCardDeck = default(DataCardDeck);
            object item_freeCardDeck;
            if (dictRoot.TryGetValue("freeCards", out item_freeCardDeck))
                freeCardDeck.FromJsonDict(item_freeCardDeck as Dictionary<string, object>);
            object item_freeCards;
            if (dictRoot.TryGetValue("leg", out item_freeCards))
                leg = new LegInfos().FromJsonDict(item_freeCards as Dictionary<string, object>);
            else
                leg = null;
            object obj;
            // The assignment inside the condition creates a boat state only when the key exists;
            // if its FromJsonDict returns false, the partly filled object is discarded by setting
            // the field to null.
            if (!dictRoot.TryGetValue("boatState", out obj) || !(boatState = new DataBoatState()).FromJsonDict(obj as Dictionary<string, object>))
                boatState = null;
            obj = null;



            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            // A null leg or boat state prints as "none" instead of throwing.
            return (new StringBuilder("{ ")
                .AppendFormat(" freeCardDeck : {0}, leg : {1}, boatState : {2}", freeCardDeck.ToString(), ((leg != null) ? leg.ToString() : "none"), ((boatState != null) ? ((object)boatState).ToString() : "none"))
                .Append(" }"))?.ToString();
        }


    }

}
