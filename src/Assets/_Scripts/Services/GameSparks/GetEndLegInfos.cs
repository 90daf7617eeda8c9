/*
 * Parses a server response dictionary into public fields for race time, rank, credit payouts,
 * champion status, VSR points and shop links. FromJsonDict first checks the response code with
 * CheckRC. If that check fails, it returns the object unchanged through FromDefault and leaves
 * IsValid unset. Otherwise it reads each field from its key and uses a fallback when the key is
 * missing, null or unparsable. Nested objects are read only when they are dictionaries, and
 * IsValid is set to true at the end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks {
	public class ResponseGetEndLegInfos : ResponseBase<ResponseGetEndLegInfos> {
		
		public long raceTime;
		public int rank;
		public int cardsCreditValue;
		public bool cardsCreditPaid;
		public int wonCreditsValue = 0;
		public bool wonCreditsPaid;
		public bool tempRank;
		public float distanceFromStart;
		public int vsrPoints;
		public StateInRace championState;
		public long championLastCalcDate = 0;
		public string championId = null;

		public string shopUrl = null;
		public string shopImageUrl = null;
		public string shopDescKey = null;

		public ResponseGetEndLegInfos() : base("scriptData", true) { }

		public override ResponseGetEndLegInfos FromDefault() {
			return this;
		}

		public override ResponseGetEndLegInfos FromJsonDict(Dictionary<string, object> dictRoot) {

			if (!this.CheckRC(dictRoot)) {
				return this.FromDefault();
			}

			object auxObject;
			// A missing, null or non-numeric value becomes -1. The explicit reset matters because
			// a failed TryParse writes 0 into the out field.
			if( !dictRoot.TryGetValue("raceTime",out auxObject) || auxObject == null || !long.TryParse(auxObject.ToString(),out this.raceTime) ) {
				this.raceTime = -1;
			}

			if( !dictRoot.TryGetValue("rank",out auxObject) || auxObject == null || !int.TryParse(auxObject.ToString(),out this.rank) ) {
				this.rank = -1;
			}


			// A missing or unparsable flag counts as a temporary rank, which also makes the
			// won-credits block below be skipped.
			if( !dictRoot.TryGetValue("tempRank",out auxObject) || auxObject == null || !bool.TryParse(auxObject.ToString(),out this.tempRank) ) {
				this.tempRank = true;
			}

			if( !dictRoot.TryGetValue("distanceFromStart",out auxObject) || auxObject == null || !float.TryParse(auxObject.ToString(),out this.distanceFromStart) ) {
				this.distanceFromStart = -1;
			}

			// Defaults are set before the lookup, so a missing cardsCredits object leaves value 0
			// and paid true.
			this.cardsCreditPaid = true;
			this.cardsCreditValue = 0;
			if( !dictRoot.TryGetValue("cardsCredits",out auxObject) || auxObject == null || !(auxObject is Dictionary<string,object> cardsCreditsDict) ) {
				cardsCreditsDict = null;
			}
			if( cardsCreditsDict != null ) {
				if( !cardsCreditsDict.TryGetValue("value",out auxObject) || auxObject == null || !int.TryParse(auxObject.ToString(),out this.cardsCreditValue) ) {
					this.cardsCreditValue = 0;
				}
				if( !cardsCreditsDict.TryGetValue("paid",out auxObject) || auxObject == null || !bool.TryParse(auxObject.ToString(),out this.cardsCreditPaid) ) {
					this.cardsCreditPaid = true;
				}
			}

			// If champion is absent or not a dictionary, the champion fields are not touched and
			// keep the values they held before.
			if( !dictRoot.TryGetValue("champion",out auxObject) || auxObject == null || !(auxObject is Dictionary<string,object> championDict) ) {
				championDict = null;
			}
			if( championDict != null ) {
				// The current state is passed as the first argument to EnumExtensions.TryParse.
				// Any failure falls back to StateInRace.none.
				if( !championDict.TryGetValue("state",out auxObject) || auxObject == null || !EnumExtensions.TryParse<StateInRace>(this.championState,auxObject.ToString(),out this.championState) ) {
					this.championState = StateInRace.none;
				}

				if( !championDict.TryGetValue("lastCalcDate",out auxObject) || auxObject == null || !long.TryParse(auxObject.ToString(),out this.championLastCalcDate) ) {
					this.championLastCalcDate = 0;
				}
				// Integer division truncates, so 1234567 becomes 1234. It also runs after the
				// fallback, where 0 stays 0.
				this.championLastCalcDate /= 1000;

				// The key is looked up literally as "_id.user_id", a single flat key rather than a
				// nested path.
				this.championId = championDict.TryGetValue("_id.user_id",out auxObject) && auxObject != null ? auxObject.ToString() : null;
			}

			this.wonCreditsPaid = true;
			this.wonCreditsValue = 0;
			// Won credits are read only when tempRank is false. While it is true, they stay at
			// value 0 and paid true.
			if( !this.tempRank ) {
				if( !dictRoot.TryGetValue("wonCredits",out auxObject) || auxObject == null || !(auxObject is Dictionary<string,object> wonCreditsDict) ) {
					wonCreditsDict = null;
				}
				if( wonCreditsDict != null ) {
					if( !wonCreditsDict.TryGetValue("value",out auxObject) || auxObject == null || !int.TryParse(auxObject.ToString(),out this.wonCreditsValue) ) {
						this.wonCreditsValue = 0;
					}		
					if( !wonCreditsDict.TryGetValue("paid",out auxObject) || auxObject == null || !bool.TryParse(auxObject.ToString(),out this.wonCreditsPaid) ) {
						this.wonCreditsPaid = true;
					}
				}
			}

			if( !dictRoot.TryGetValue("vsrPoints",out auxObject) || auxObject == null || !int.TryParse(auxObject.ToString(),out this.vsrPoints) ) {
				this.vsrPoints = 0;
			}


			if( !dictRoot.TryGetValue("merchandising",out auxObject) || auxObject == null || !(auxObject is Dictionary<string,object> merchandisingInfosDict) ) {
				merchandisingInfosDict = null;
			}
			if( merchandisingInfosDict != null ) {
				// Each shop field is null when its key is missing or null. When merchandising is
				// absent, these fields keep their prior values.
				this.shopUrl = merchandisingInfosDict.TryGetValue("shopUrl",out auxObject) && auxObject != null ? auxObject.ToString() : null;
				this.shopImageUrl = merchandisingInfosDict.TryGetValue("shopImageUrl",out auxObject) && auxObject != null ? auxObject.ToString() : null;
				this.shopDescKey = merchandisingInfosDict.TryGetValue("shopDescKey",out auxObject) && auxObject != null ? auxObject.ToString() : null;
			}

			this.IsValid = true;

			return this;
		}

	}
}
