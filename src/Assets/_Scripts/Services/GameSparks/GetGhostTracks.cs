/*
 * Parses a ghost-race reply into the leader's identity, boat and track, plus the player's own
 * track. Leader data is all-or-nothing. Without both a non-empty "leaderId" and a "leaderBoat"
 * dictionary, every leader field is nulled and "leaderTrack" is not read. "myTrack" is parsed
 * separately through the same point helper. Empty or missing tracks become null. A passing RC
 * check always marks the response valid, even when both tracks are absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks {
	public class ResponseGetGhostTracks : ResponseBase<ResponseGetGhostTracks> {

		public string LeaderId;
		public string LeaderName;
		public BoatInfos? LeaderBoatNullable;

		public List<TrajectoryPoint> LeaderTrack;
		public List<TrajectoryPoint> MyTrack;

		public ResponseGetGhostTracks() : base("scriptData", true) { }

		public override ResponseGetGhostTracks FromDefault() {
			this.LeaderTrack = null;
			this.MyTrack = null;
			this.LeaderBoatNullable = null;
			this.LeaderId = null;
			this.LeaderName = null;

			return this;
		}

		public override ResponseGetGhostTracks FromJsonDict(Dictionary<string, object> dictRoot) {

			if (!this.CheckRC(dictRoot)) {
				return this.FromDefault();
			}

			object tokenValue;
			int TrajectoryPointCount;
			List<object> TrajectoryPointList;

			// The assignment to LeaderId happens inside the condition, so LeaderId is already set
			// when the else branch runs.
			if( !dictRoot.TryGetValue("leaderId",out tokenValue) || tokenValue == null || string.IsNullOrEmpty(this.LeaderId =  tokenValue.ToString()) ) {
				this.LeaderId = null;
				this.LeaderBoatNullable = null;
				this.LeaderTrack = null;
				this.LeaderName = null;
			} else {
				// The leader name is optional and may stay null while the rest of the leader data
				// is kept.
				this.LeaderName = dictRoot.TryGetValue("leaderName",out tokenValue) && tokenValue != null ? tokenValue.ToString() : null;
				// A leader id without a boat dictionary discards the id and name as well.
				if( !dictRoot.TryGetValue("leaderBoat",out tokenValue) || tokenValue == null || !(tokenValue is Dictionary<string,object> auxDict) ) {
					this.LeaderId = null;
					this.LeaderBoatNullable = null;
					this.LeaderTrack = null;
					this.LeaderName = null;
				} else {
					this.LeaderBoatNullable = new BoatInfos().FromJsonDict( auxDict );

					// A missing or non-list "leaderTrack" counts as zero points.
					TrajectoryPointList = dictRoot.TryGetValue("leaderTrack",out tokenValue) ? tokenValue as List<object> : null;
					TrajectoryPointCount = TrajectoryPointList != null ? TrajectoryPointList.Count : 0;
					if (TrajectoryPointCount > 0) {
						// The list exists once there are entries, so if every entry is rejected
						// LeaderTrack is empty rather than null.
						this.LeaderTrack = new List<TrajectoryPoint>();
						TrajectoryPoint? point;
						Dictionary<string,object> auxDict2;
						for (int i = 0 ; i < TrajectoryPointCount ; i++) {
							auxDict2 = TrajectoryPointList[i] as Dictionary<string,object>;
							if( auxDict2 == null ) {
								continue;
							}
							point = this._GetTrajectoryPointFromDict( auxDict2 );
							if( point != null ) {
								this.LeaderTrack.Add( (TrajectoryPoint) point );
							}
						}
					} else {
						this.LeaderTrack = null;
					}
				}
			}

			// Parsed whether or not leader data was accepted.
			TrajectoryPointList = dictRoot.TryGetValue("myTrack",out tokenValue) ? tokenValue as List<object> : null;
			TrajectoryPointCount = TrajectoryPointList != null ? TrajectoryPointList.Count : 0;
			if (TrajectoryPointCount > 0) {
				this.MyTrack = new List<TrajectoryPoint>();
				TrajectoryPoint? point;
				Dictionary<string,object> auxDict;
				for (int i = 0 ; i < TrajectoryPointCount ; i++) {
					auxDict = TrajectoryPointList[i] as Dictionary<string,object>;
					if( auxDict == null ) {
						continue;
					}
					point = this._GetTrajectoryPointFromDict( auxDict );
					if( point != null ) {
						this.MyTrack.Add( (TrajectoryPoint) point );
					}
				}
			} else {
				// Null, not an empty list, when "myTrack" is missing, not a list or empty.
				this.MyTrack = null;
			}

			tokenValue = null;

			this.IsValid = true;
			return this;
		}

		/// <summary>
		/// Builds a point only when lat, lon and ts are all present and parse from their text form;
		/// any failure returns null so callers can skip that point.
		/// </summary>
		private TrajectoryPoint? _GetTrajectoryPointFromDict( Dictionary<string,object> dict ) {
			if( dict == null ) {
				return null;
			}
			object pointValue;
			float latitude;
			if( !dict.TryGetValue("lat",out pointValue) || pointValue == null || !float.TryParse(pointValue.ToString(),out latitude) ) {
				return null;
			}
			float longitude;
			if( !dict.TryGetValue("lon",out pointValue) || pointValue == null || !float.TryParse(pointValue.ToString(),out longitude) ) {
				return null;
			}
			long timestamp;
			if( !dict.TryGetValue("ts",out pointValue) || pointValue == null || !long.TryParse(pointValue.ToString(),out timestamp) ) {
				return null;
			}
			pointValue = null;
			return new TrajectoryPoint(latitude,longitude,timestamp,false,0);
		}

	}

}
