/*
 * Parses a GameSparks boat-track reply into a list of trajectory points. FromEventResponse first
 * runs the base-class response and RC checks, falling back to FromDefault on failure. It then
 * reads the "track" list from script data. Points lacking any of lat, lon or ts are skipped rather
 * than failing the whole track.
 */
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using Services.GameSparks;

namespace Services.GameSparks {
	public class ResponseGetBoatTrack : ResponseBase<ResponseGetBoatTrack> {

		public List<TrajectoryPoint> trajectoryPoints = null;

		public ResponseGetBoatTrack() : base("scriptData", true) { }

		public override ResponseGetBoatTrack FromDefault() {
			this.trajectoryPoints = null;
			return this;
		}

		public override ResponseGetBoatTrack FromEventResponse(GSTypedResponse eventResponse) {

			if( !this.CheckResponse(eventResponse) ) {
				return this.FromDefault();
			}

			if( !this.CheckRC(eventResponse) ) {
				return this.FromDefault();
			}

			if (eventResponse.ScriptData != null) {

				// The list is created before "track" is read, so script data without a track still
				// yields a valid response with an empty list.
				this.trajectoryPoints = new List<TrajectoryPoint>();
				List<GSData> track = eventResponse.ScriptData.GetGSDataList("track");
				if (track != null){
					foreach (var point in track){
						float? latitude = point.GetFloat("lat");
						float? longitude = point.GetFloat("lon");
						long? timestamp = point.GetLong("ts");
						if( latitude != null && longitude != null && timestamp != null ) {
							// Uses the same trailing constructor arguments (false, 0) as the
							// ghost-track parser.
							this.trajectoryPoints.Add(new TrajectoryPoint((float)latitude,(float)longitude,(long)timestamp,false,0f));
						}
					}
				}

				this.IsValid = true;
				return this;
			}

			// No script data leaves trajectoryPoints null.
			return this.FromDefault();
		}

	}
}
