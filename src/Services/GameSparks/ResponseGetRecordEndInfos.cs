/*
 * Parses end-of-record results. RecordInfos holds the record's gate and attempt details;
 * ResponseGetRecordEndInfos adds rank, time, card credits, won credits, vsrPoints and shop links.
 * ResponseGetRecordEndInfos.FromJsonDict requires "record", "rank" and "time" and falls back to
 * FromDefault when any of them is missing or unparsable; the other fields take defaults.
 * RecordInfos.FromJsonDict can fill a missing last ranking gate from the leg checkpoints of the
 * game's current state, but only when given an arrived boat state, which ResponseGetRecordEndInfos
 * does not pass. ToResponseGetEndLegInfos copies the parsed results into a ResponseGetEndLegInfos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RecordInfos
    {
        /// <summary>
        /// Times are stored in milliseconds and exposed in whole seconds, truncated, so 125900 ms
        /// gives 125; a stored 0 means no time and gives null.
        /// </summary>
        public long? LastFinishTimeS
        {
            get
            { return m_lastFinishTimeMS == 0 ? (long?)null : m_lastFinishTimeMS / 1000; }
        }

        public long? LastRankingGateTimeS
        {
            get
            { return m_lastRankingGateTimeMS == 0 ? (long?)null : m_lastRankingGateTimeMS / 1000; }
        }


        public int lastRankingGate;
        public string lastRankingGateName;
        public int attemptCounter;

        private long m_lastFinishTimeMS;
        private long m_lastRankingGateTimeMS;


        public RecordInfos(int lastRankingGate, string lastRankingGateName, int attemptCounter, long lastFinishTimeMS, long lastRankingGateTimeMS)
        {
            this.lastRankingGate = lastRankingGate;
            this.lastRankingGateName = lastRankingGateName;
            this.attemptCounter = attemptCounter;
            m_lastFinishTimeMS = lastFinishTimeMS;
            m_lastRankingGateTimeMS = lastRankingGateTimeMS;
        }

        /// <summary>
        /// Returns null for a null dictionary; otherwise each field defaults to 0 or an empty name
        /// when it is missing, null or unparsable.
        /// </summary>
        public static RecordInfos FromJsonDict(Dictionary<string, object> dictRoot, DataBoatState boatState = null)
        {
            if (dictRoot == null)
                return null;
            object tmp;
            // Read before lastRankingGate because the gate fallback below runs only when this time
            // is positive.
            if (!dictRoot.TryGetValue("lastRankingGateTime", out tmp) || tmp == null || tmp == null || !long.TryParse(tmp.ToString(), out long lastRankingGateTimeMS))
                lastRankingGateTimeMS = 0;

            int lastRankingGate = 0;
            // A failed int.TryParse leaves lastRankingGate at 0, so the fallback starts from 0 and
            // keeps that value when no gate is found.
            if (!dictRoot.TryGetValue("lastRankingGate", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out lastRankingGate))
            {
                if (lastRankingGateTimeMS > 0 && boatState != null && boatState.state == StateInRace.arrived)
                {
                    Game game = Game.Instance;
                    if (game != null)
                    {
                        FSM fsm = game.FSM;
                        if (fsm != null)
                        {
                            // The leg data comes from whichever of these two states is current; in
                            // any other state legInfos stays null and the gate stays 0.
                            StateEnterRace enterRaceState = fsm.CurrState as StateEnterRace;
                            StateInGame inGameState = fsm.CurrState as StateInGame;
                            LegInfos legInfos = null;
                            if (enterRaceState != null)
                            {
                                legInfos = enterRaceState.EnterRaceData.LegInfos;
                            }
                            else if(inGameState != null && inGameState.EnterRaceData != null)
                            {
                                legInfos = inGameState.EnterRaceData.LegInfos;
                            }
                            if (legInfos != null)
                            {
                                if (legInfos.checkpoints != null)
                                {
                                    int chkCount = legInfos.checkpoints.Count;
                                    if (chkCount > 0)
                                    {
                                        CheckpointInfos lastGate = new CheckpointInfos();
                                        // Scans backwards from the last checkpoint for the first
                                        // one whose display is gate. For checkpoints [gate group
                                        // 1, gate group 3, a non-gate last], the scan stops at
                                        // index 1 and the gate becomes 3.
                                        int i = chkCount - 1;
                                        for (; i >= 0; i--)
                                        {
                                            lastGate = legInfos.checkpoints[i];
                                            if (lastGate.display == CheckpointInfos.Display.gate)
                                                break;
                                        }
                                        // After a scan that finds no gate, lastGate still holds
                                        // checkpoint 0, so i, not lastGate, tells whether a gate
                                        // was found; a group of 0 or less leaves the gate at 0.
                                        if (i >= 0)
                                        {
                                            if (lastGate.group > 0)
                                                lastRankingGate = lastGate.group;
                                        }
                                    }

                                }

                            }
                        }
                    }
                }
            }

            string lastRankingGateName;
            if (!dictRoot.TryGetValue("lastRankingGateName", out tmp) || tmp == null || string.IsNullOrEmpty(lastRankingGateName = tmp.ToString()))
            {
                lastRankingGateName = string.Empty;
            }

            if (!dictRoot.TryGetValue("attemptCounter", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out int attemptCounter))
            {
                attemptCounter = 0;
            }


            if (!dictRoot.TryGetValue("lastFinishTime", out tmp) || tmp == null || tmp == null || !long.TryParse(tmp.ToString(), out long lastFinishTimeMS))
                lastFinishTimeMS = 0;
            tmp = null;


            return new RecordInfos(lastRankingGate, lastRankingGateName, attemptCounter, lastFinishTimeMS, lastRankingGateTimeMS);
        }

        /// <summary>
        /// Copies the raw millisecond values, so the copy exposes the same seconds and the same
        /// null cases.
        /// </summary>
        public RecordInfos Copy()
        {
            return new RecordInfos(lastRankingGate, lastRankingGateName, attemptCounter, m_lastFinishTimeMS, m_lastRankingGateTimeMS);
        }
    }

	public class ResponseGetRecordEndInfos : ResponseBase<ResponseGetRecordEndInfos>
	{
        public RecordInfos record = null;
        /// <summary>
        /// Player rank in the race
        /// </summary>
        public int rank;
        /// <summary>
        /// Player time in s
        /// </summary>
        public long time;

        public int cardsCreditValue = 0;
        public bool cardsCreditPaid = false;

        public int wonCreditsValue = 0;
        public bool wonCreditsPaid = false;

        public int vsrPoints = 0;
        public bool tempRank = false;



        public string shopUrl = null;
        public string shopImageUrl = null;
        public string shopDescKey = null;



        /// <summary>
        /// Carries time over as raceTime and sets distanceFromStart to 0; the record itself is not
        /// passed on.
        /// </summary>
        public ResponseGetEndLegInfos ToResponseGetEndLegInfos()
        {
            return new ResponseGetEndLegInfos
            {
                tempRank = this.tempRank,
                vsrPoints = this.vsrPoints,
                raceTime = this.time,
                rank = this.rank,
                cardsCreditPaid = this.cardsCreditPaid,
                cardsCreditValue = this.cardsCreditValue,
                distanceFromStart = 0f,
                wonCreditsPaid = this.wonCreditsPaid,
                wonCreditsValue = this.wonCreditsValue,

                shopUrl = this.shopUrl,
                shopImageUrl = this.shopImageUrl,
                shopDescKey = this.shopDescKey

            };
        }

        public ResponseGetRecordEndInfos() : base("scriptData", true) { }

        /// <summary>
        /// A failed response shows as a null record and a rank of -1.
        /// </summary>
        public override ResponseGetRecordEndInfos FromDefault()
        {
			record = null;
			rank = -1;
			
			return this;
		}

        public override ResponseGetRecordEndInfos FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            // Record, rank and time are required and read in that order; the first one missing or
            // unparsable sends the response to FromDefault. RecordInfos is parsed without a boat
            // state, so its gate fallback does not run here.
            object tmp;

            // record
            if ((record = dictRoot.TryGetValue("record", out tmp) ? RecordInfos.FromJsonDict(tmp as Dictionary<string, object>) : null) == null)
                return FromDefault();

            // rank
            if (!dictRoot.TryGetValue("rank", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out rank))
                return FromDefault();

            // time
            if (!dictRoot.TryGetValue("time", out tmp) || tmp == null || !long.TryParse(tmp.ToString(), out time))
                return FromDefault();


            // cards credits
            cardsCreditPaid = true;
            // Card credits default to value 0 and paid true, both when "cardsCredits" is absent
            // and when one of its fields is missing or unparsable.
            cardsCreditValue = 0;
            // Reused for cardsCredits, wonCredits and merchandising; each section resets it to
            // null when its key is absent or not a dictionary, so a later section never reads an
            // earlier section's dictionary.
            Dictionary<string, object> tmpDict;
            if (!dictRoot.TryGetValue("cardsCredits", out tmp) || tmp == null || (tmpDict = tmp as Dictionary<string, object>) == null)
                tmpDict = null;
            if (tmpDict != null)
            {
                if (!tmpDict.TryGetValue("value", out tmp) || tmp == null || !Int32.TryParse(tmp.ToString(), out cardsCreditValue))
                    cardsCreditValue = 0;

                // bool.TryParse accepts the "True"/"False" text of a boxed bool as well as
                // lowercase strings.
                if (!tmpDict.TryGetValue("paid", out tmp) || tmp == null || !bool.TryParse(tmp.ToString(), out cardsCreditPaid))
                    cardsCreditPaid = true;
            }

            // Temporary rank ?
            if (!dictRoot.TryGetValue("tempRank", out tmp) || tmp == null || !bool.TryParse(tmp.ToString(), out tempRank))
                tempRank = true;


            // won credits
            wonCreditsPaid = true;
            wonCreditsValue = 0;
            // A missing or unparsable "tempRank" counts as temporary. Won credits are read only
            // for a final rank, so a temporary rank keeps value 0 and paid true.
            if (!tempRank)
            {
                if (!dictRoot.TryGetValue("wonCredits", out tmp) || tmp == null || (tmpDict = tmp as Dictionary<string, object>) == null)
                    tmpDict = null;
                if (tmpDict != null)
                {
                    if (!tmpDict.TryGetValue("value", out tmp) || tmp == null || !Int32.TryParse(tmp.ToString(), out wonCreditsValue))
                        wonCreditsValue = 0;

                    if (!tmpDict.TryGetValue("paid", out tmp) || tmp == null || !bool.TryParse(tmp.ToString(), out wonCreditsPaid))
                        wonCreditsPaid = true;
                }
            }

            // Vsr Points
            if (!dictRoot.TryGetValue("vsrPoints", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out vsrPoints))
                vsrPoints = 0;


            // Merchandising
            if (!dictRoot.TryGetValue("merchandising", out tmp) || tmp == null || (tmpDict = tmp as Dictionary<string, object>) == null)
                tmpDict = null;
            if (tmpDict != null)
            {
                // Within "merchandising", each missing or null entry gives null.
                shopUrl = tmpDict.TryGetValue("shopUrl", out tmp) && tmp != null ? tmp.ToString() : null;
                shopImageUrl = tmpDict.TryGetValue("shopImageUrl", out tmp) && tmp != null ? tmp.ToString() : null;
                shopDescKey = tmpDict.TryGetValue("shopDescKey", out tmp) && tmp != null ? tmp.ToString() : null;
            }

            IsValid = true;
            return this;
		}
    }
}
