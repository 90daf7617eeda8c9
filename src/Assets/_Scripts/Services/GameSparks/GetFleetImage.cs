/*
 * Turns a GameSparks fleet reply into a density map from latitude to longitude to boat count. Each
 * "fleet" row is a list read as [lat, lon, count], parsed from its text form. Rows at the same
 * coordinates overwrite earlier ones. A "size" value is read alongside and defaults to 1.
 * FromDefault changes nothing, so failed checks leave earlier field values in place.
 */
using System.Collections.Generic;
using GameSparks.Core;

namespace Services.GameSparks {

	public class ResponseGetFleetImage : ResponseBase<ResponseGetFleetImage> {

		public ResponseGetFleetImage() : base("scriptData", true) { }

		public Dictionary<float,Dictionary<float,float>> densityMap = null;
		public int size;

		public override ResponseGetFleetImage FromDefault() {
			return this;
		}

		public override ResponseGetFleetImage FromEventResponse(GSTypedResponse eventResponse) {

			if( !this.CheckResponse(eventResponse) ) {
				return this.FromDefault();
			}

			if( !this.CheckRC(eventResponse) ) {
				return this.FromDefault();
			}

			if (eventResponse.ScriptData != null) {
				// Falls back to 1 when script data has no "size".
				this.size = eventResponse.ScriptData.GetInt("size") ?? 1;
				object auxObject = null;
				if( eventResponse.ScriptData.BaseData.TryGetValue("fleet",out auxObject) ) {
					List<object> fleetList = auxObject as List<object>;
					if( fleetList != null && fleetList.Count > 0 ) {
						// A new map is built only when "fleet" is a non-empty list; otherwise
						// densityMap keeps its previous value.
						this.densityMap = new Dictionary<float,Dictionary<float,float>>();
						int scriptDataIndex = -1;
						while( ++scriptDataIndex < fleetList.Count ) {
							List<object> row = fleetList[scriptDataIndex] as List<object>;
							if( row != null && row.Count > 0 ) {
								float lat = float.Parse(row[0].ToString());
								float lon = float.Parse(row[1].ToString());
								int count = int.Parse(row[2].ToString());
								if( !this.densityMap.ContainsKey(lat) ) {
									this.densityMap[lat] = new Dictionary<float,float>();
								}
								// Example: rows [10.5, 20, 3] and [10.5, 21, 1] give
								// densityMap[10.5] = {20: 3, 21: 1}; keys must match the float
								// exactly on lookup.
								this.densityMap[lat][lon] = (float)count;
							}
							// Set inside the loop, so IsValid becomes true only when the fleet
							// list has at least one row.
							this.IsValid = true;
						}
					}
				}
				return this;
			}

			return this.FromDefault();
		}

		public override string ToString() {
			string message = "GetFleetImage:";
			return message;
		}
	}
}
