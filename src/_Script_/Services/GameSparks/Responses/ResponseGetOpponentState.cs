/*
 * Parses one opponent's boat state from a JSON dictionary into a one-element BoatStates list.
 * FromJsonDict needs a good result code and a "boatState" object. Otherwise FromDefault empties
 * the list, reusing it when it exists.
 */
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class ResponseGetOpponentState : ResponseBase<ResponseGetOpponentState>
    {
        #region MEMBERS
        public List<DataBoatState> BoatStates = new List<DataBoatState>();
        #endregion

        public ResponseGetOpponentState() : base("scriptData", true)
        {
        }

        #region METHODS
        public override ResponseGetOpponentState FromDefault()
        {
            // The public list can be set to null from outside, so in that case it is rebuilt
            // rather than cleared.
            if (BoatStates == null)
            {
                BoatStates = new List<DataBoatState>();
            }
            else
            {
                BoatStates.Clear();
            }

            return this;
        }

        public override ResponseGetOpponentState FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }

            Dictionary<string, object> dict = dictRoot.ContainsKey("boatState") ? dictRoot["boatState"] as Dictionary<string, object> : null;

            if (dict == null)
            {
                return FromDefault();
            }

            BoatStates = new List<DataBoatState>();

            DataBoatState state = new DataBoatState();
            state.FromJsonDict(dict);

            // A "real" boat is always reported as racing, whatever state FromJsonDict read.
            if (state.type == "real")
            {
                state.state = StateInRace.racing;
            }

            BoatStates.Add(state);

            this.IsValid = true;

            return this;
        }

        public override string ToString()
        {
            // Only the first state is printed, since FromJsonDict stores at most one.
            StringBuilder sb = new StringBuilder(BoatStates != null && BoatStates.Count > 0 ? BoatStates[0].ToString() : "No boat state");
            return sb.ToString();
        }
        #endregion
    }
}
