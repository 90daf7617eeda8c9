/*
 * Builds the opponent fleet from a JSON response. Each entry of the "res" list with a non-empty
 * userId becomes a DataBoatState whose _id combines that userId with a race id and leg number.
 * Those two numbers come from the response's "_id" object when both parse; otherwise they come
 * from the race the game's state machine is in, and failing that they are 0 and 1. SortByDistance
 * can then order the fleet nearest first using DistanceSorter. A bad result code or an empty or
 * absent list leaves BoatStates empty through FromDefault.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class ResponseGetOpponents : ResponseBase<ResponseGetOpponents>
    {
        #region MEMBERS
        public List<DataBoatState> BoatStates = new List<DataBoatState>();
        #endregion

        public ResponseGetOpponents() : base("scriptData", true)
        {
        }

        #region METHODS
        /// <summary>
        /// Sorts in place by ascending distFromPlayer. List.Sort is not stable, so boats that
        /// compare equal may swap places.
        /// </summary>
        public void SortByDistance()
        {
            if (BoatStates != null && BoatStates.Count > 0)
            {
                DistanceSorter sorter = new DistanceSorter();
                BoatStates.Sort(sorter);
            }
        }

        public override ResponseGetOpponents FromDefault()
        {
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

        public override ResponseGetOpponents FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }

            object val;

            List<object> dictList = dictRoot.ContainsKey("res") ? dictRoot["res"] as List<object> : null;

            if (dictList == null || dictList.Count == 0)
            {
                return FromDefault();
            }

            int raceId = 0;
            int legNum = 1;
            bool found = false;

            if (dictRoot.TryGetValue("_id", out val))
            {
                Dictionary<string, object> id = val as Dictionary<string, object>;
                Dictionary<string, object> dictId = id;
                // Values are read through ToString and parsed as floats before truncation, so a
                // stored 12 or "12.0" gives 12. Found is set only when both race_id and leg_num
                // parse.
                if (id != null && 
                    dictId.TryGetValue("race_id", out val) && val != null && float.TryParse(val.ToString(), out float raceIdValue) &&
                    dictId.TryGetValue("leg_num", out val) && val != null && float.TryParse(val.ToString(), out float legNumValue))
                {
                    raceId = (int)raceIdValue;
                    legNum = (int)legNumValue;
                    found = true;
                }
            }

            if (!found)
            {
                // Any missing link among Game, FSM, a current StateInGame or its EnterRaceData
                // yields raceId 0 and legNum 1.
                Game game = Game.Instance;
                FSM fsm = game != null ? game.FSM : null;
                StateInGame stateInGame = fsm != null ? fsm.CurrState as StateInGame : null;
                raceId = stateInGame != null && stateInGame.EnterRaceData != null ? stateInGame.EnterRaceData.RaceId : 0;
                legNum = stateInGame != null && stateInGame.EnterRaceData != null ? stateInGame.EnterRaceData.LegNum : 1;
            }

            BoatStates = new List<DataBoatState>();

            foreach (Dictionary<string, object> dict in dictList)
            {
                // Null entries and entries without a usable userId are skipped rather than failing
                // the whole response.
                if (dict == null)
                {
                    continue;
                }

                if (!dict.TryGetValue("userId", out val) || val == null ||
                    val.ToString().Length == 0)
                {
                    continue;
                }

                DataBoatState state = new DataBoatState();
                state.FromJsonDict(dict);
                // Assigned after FromJsonDict so the id is always built from userId and the race
                // and leg resolved above.
                state._id = new _Id(val.ToString(), raceId, legNum);

                if (state.type == "real")
                {
                    state.state = StateInRace.racing;
                }

                BoatStates.Add(state);
            }

            // Marked valid even if every entry was skipped.
            this.IsValid = true;

            val = null;
            return this;
        }

        public override string ToString()
        {
            string output = "FLEET: ";

            if (BoatStates != null && BoatStates.Count > 0)
            {
                foreach (DataBoatState boatState in BoatStates)
                {
                    output += "\n - " + boatState.ToShortString();
                }
            }
            else
            {
                output += "null";
            }

            return output;
        }
        #endregion

        #region CLASSES
        public class DistanceSorter : IComparer<DataBoatState>, IComparer
        {
            public DistanceSorter()
            {
            }

            public int Compare(DataBoatState state1, DataBoatState state2)
            {
                // Multiplies the distance gap by 100 and truncates it to an int. So 1.5 against
                // 1.2 gives 30 and the farther boat sorts later, while 1.234 against 1.230 gives 0
                // and the two count as equal.
                return (int)((state1.distFromPlayer - state2.distFromPlayer) * 100);
            }

            int IComparer.Compare(object data1, object data2)
            {
                return this.Compare((DataBoatState)data1, (DataBoatState)data2);
            }
        }
        #endregion
    }
}
