/*
 * Applies the reply to a sent boat action to the running game. From the script data it takes the
 * server clock offset, the action time in seconds and any granted cards. While the player is in a
 * race, it then updates the auto-sail end time and sets up the sail, waypoint and program control
 * managers from the returned actions, skipping any manager that has no instance. IsValid is set
 * whenever script data exists.
 */
using System.Collections.Generic;
using System.Text;

using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseSendBoatAction : ResponseBase<ResponseSendBoatAction>
	{
		public long serverTSDelta;
		public long actionTS;
		/// <summary>
		/// This deck is reused across calls: each reply's cardPack is parsed into the same deck
		/// before it is added to CardsManager.
		/// </summary>
		DataCardDeck m_cardDeckDelta = new DataCardDeck() { isWelcome = false, isSet = false, cards = new Dictionary<BoatCardType, int>() };

		public ResponseSendBoatAction() : base("scriptData", true)
		{
		}

		public override ResponseSendBoatAction FromEventResponse(GSTypedResponse eventResponse)
		{
			if (!CheckResponse(eventResponse))
			{
				return FromDefault();
			}

			if (!CheckRC(eventResponse))
			{
				return FromDefault();
			}

			if (eventResponse.ScriptData != null)
			{
				long? serverTs = eventResponse.ScriptData.GetLong("serverTs");
				if (serverTs.HasValue &&
					serverTs.HasValue &&
					serverTs.Value > 0)
				{
					// This is the offset in seconds between the server and local clocks. A
					// serverTs of 10,000 milliseconds with a local now of 7 seconds gives 3. A
					// missing or non-positive serverTs keeps the previous offset.
					serverTSDelta = (long)(serverTs.Value / 1000) - TimeUtils.UnixTimeStampNowByTicks;
				}

				long? nullableActionTS = eventResponse.ScriptData.GetLong("actionTs");
				actionTS = nullableActionTS.HasValue ? nullableActionTS.Value / 1000 : 0;

				GSData gsCardDeckDelta = eventResponse.ScriptData.GetGSData("cardPack");
				string cardDeckDeltaJSON = gsCardDeckDelta != null ? gsCardDeckDelta.JSON : null;
				if (!string.IsNullOrEmpty(cardDeckDeltaJSON))
				{
					// The GSData is turned back into JSON text and decoded with MiniJSON, so
					// DataCardDeck.FromJsonDict receives a plain dictionary.
					m_cardDeckDelta.FromJsonDict(MiniJSON.Json.Deserialize(cardDeckDeltaJSON) as Dictionary<string, object>);
					if (CardsManager.Instance != null)
					{
						CardsManager.Instance.AddCards(m_cardDeckDelta);
					}
				}

				StateInGame currStateInGame = Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null;
				PlayerMe me = Game.Instance != null ? Game.Instance.PlayerManager.Me : null;

				if (currStateInGame != null &&
					currStateInGame.EnterRaceData != null &&
					me != null)
				{
					long raceStartDate = currStateInGame.EnterRaceData.StartDateTS;

					var boatState = eventResponse.ScriptData.GetGSData("boatStateExtract");

					long? tsEndOfAutoSail = boatState?.GetLong("tsEndOfAutoSail");
					// The value is converted to seconds and raised to at least the race start.
					// With a start of 1,000 seconds, an end of 500,000 milliseconds becomes 1,000.
					// Zero or negative values pass through unconverted.
					if (tsEndOfAutoSail.HasValue)
						tsEndOfAutoSail = tsEndOfAutoSail.HasValue && tsEndOfAutoSail.Value > 0
							? (raceStartDate > (tsEndOfAutoSail.Value / 1000) ? raceStartDate : (tsEndOfAutoSail.Value / 1000) ) // if boat is not enrolled put it in the future(at least in startDate)
							: tsEndOfAutoSail;

					me.AutoSailEndTimestampS = tsEndOfAutoSail;

					List<GSData> actions = eventResponse.ScriptData.GetGSDataList("boatActions");
					int count = actions != null ? actions.Count : 0;
					// The GSData actions are joined into one JSON array, so two entries become
					// "[a, b]" and MiniJSON yields the List<object> that the converter expects.
					StringBuilder jsonActionsSB = new StringBuilder("[");
					for (int i = 0; i < count; ++i)
					{
						if (i > 0) jsonActionsSB.Append(", ");
						jsonActionsSB.Append(actions[i].JSON);
					}
					jsonActionsSB.Append("]");
					List<BoatAction> actionsList = BoatActionServerFormat.FromBoatActionsDictListToBoatActionsList(MiniJSON.Json.Deserialize(jsonActionsSB.ToString()) as List<object>);

					SailControlManager sailControlManager = SailControlManager.Instance;
					if (sailControlManager != null)
					{
						Constants.SailsId sailsId = default(Constants.SailsId);
						int qty = 0;

						// Overwrites the local end time with the value GetSailBoatAction computes.
						// That value reaches the player only when a sail action with a non-NaN
						// value is found.
						BoatAction boatActionSail = BoatAction.GetSailBoatAction(actionsList, raceStartDate, me.AutoSailEndTimestampS, out tsEndOfAutoSail);

						if (boatActionSail != null && !float.IsNaN(boatActionSail.value))
						{
							me.AutoSailEndTimestampS = tsEndOfAutoSail;

							qty = boatActionSail.qty;
							sailsId = (Constants.SailsId)((int)boatActionSail.value);
							// Only sail ids at or past SailsId.all extend auto-sail, by qty times
							// HoursToSeconds(autoSailDurationInHour). The extension starts from
							// the later of race start and server now when no end is set, and from
							// the current end otherwise.
							if ((int)sailsId >= (int)Constants.SailsId.all)
							{
								if (me.AutoSailEndTimestampS == null)
								{
									long nowTS = TimeUtils.UnixTimeStampNowServer;
									me.AutoSailEndTimestampS = (raceStartDate > nowTS ? raceStartDate : nowTS)
										+ qty * TimeUtils.HoursToSeconds(Game.ServerSettings.autoSailDurationInHour);
								}
								else
								{
									me.AutoSailEndTimestampS += qty * TimeUtils.HoursToSeconds(Game.ServerSettings.autoSailDurationInHour);
								}

								sailControlManager.Setup(qty, "RepsonseSendBoatAction.FromEventResponse(1)", sailsId, true);

								if (boatActionSail != null)
								{
									sailControlManager.BoatAction.ts = boatActionSail.ts;
								}
							}
						}
					}

					WaypointsControlManager wpcm = WaypointsControlManager.Instance;
					if (wpcm != null)
					{
						BoatAction boatActionWPoints = BoatAction.GetBoatAction(actionsList, BoatActionType.wp);
						// The waypoint and program managers are set up only when their action
						// carries at least one value.
						if (boatActionWPoints != null && boatActionWPoints.values != null && 1 <= boatActionWPoints.values.Length)
						{
							wpcm.Setup(true, boatActionWPoints.GetCoordsWithIndex());
						}
					}

					ProgramControlManager pcm = ProgramControlManager.Instance;
					if (pcm != null)
					{
						BoatAction boatActionProg = BoatAction.GetBoatAction(actionsList, BoatActionType.prog);
						if (boatActionProg != null && boatActionProg.values != null && 1 <= boatActionProg.values.Length)
						{
							pcm.Setup(true, boatActionProg.GetProgData());
						}
					}
				}
				IsValid = true;
			}

			return this;
		} // FromEventResponse()
	}
}
