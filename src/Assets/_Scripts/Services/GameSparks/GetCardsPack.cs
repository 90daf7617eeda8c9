/*
 * Parses the card-pack reply into a list of DataCardPack entries plus an optional solo-card time.
 * Each dictionary in "packs" becomes one pack. A missing or non-list "packs" gives an empty list.
 * A positive "tsSoloCard" also creates a Timer from the raw value; otherwise the time is set to -1
 * and the timer to null.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Services.GameSparks {

	public class ResponseGetCardsPack : ResponseBase<ResponseGetCardsPack> {

		public ResponseGetCardsPack() : base("scriptData", true) { }

		public List<DataCardPack> packs;
		public long tsSoloCard;
		public Timer soloCardTimer;

		/// <summary>
		/// tsSoloCard is in milliseconds, so 90000 gives 90; the -1 sentinel gives 0 through
		/// integer division.
		/// </summary>
		public long SoloCardEndTS {
			get {
				return this.tsSoloCard / 1000;
			}
		}

		public override ResponseGetCardsPack FromDefault() {
			this.packs = new List<DataCardPack>();
			this.tsSoloCard = -1;
			return this;
		}

		public override ResponseGetCardsPack FromJsonDict( Dictionary<string,object> dictRoot ){
			if( !this.CheckRC(dictRoot) ) {
				return FromDefault();
			}

			this.packs = new List<DataCardPack>();
			DataCardPack auxPack;

			if( dictRoot.TryGetValue("packs",out object auxObject) ) {
				// Non-list values give null here and leave packs empty; entries that are not
				// dictionaries are skipped.
				List<object> infos = dictRoot["packs"] as List<object>;
				if( infos != null && infos.Count > 0 ) {
					foreach( object info in infos ) {
						Dictionary<string,object> auxDict = info as Dictionary<string,object>;
						if( auxDict != null ) {
							auxPack = new DataCardPack();
							// The parse result is not checked, so every dictionary entry is added.
							auxPack.FromJsonDict(auxDict);
							this.packs.Add(auxPack);
						}
					}
				}
			}

			// Zero or negative values are treated the same as a missing value.
			if( dictRoot.TryGetValue("tsSoloCard",out auxObject) && auxObject != null && long.TryParse(auxObject.ToString(),out this.tsSoloCard) && this.tsSoloCard > 0 ) {
				this.soloCardTimer = new Timer(this.tsSoloCard,true);
			} else {
				this.tsSoloCard = -1;
				this.soloCardTimer = null;
			}

			auxObject = null;
			this.IsValid = true;
			return this;
		}

		public override string ToString () {
			StringBuilder builder = new StringBuilder("Card Packs: ");
			if( this.packs != null ) {
				foreach( DataCardPack pack in this.packs ) {
					// Each pack is followed by ", ", including the last one.
					builder.Append(pack.ToString()).Append(", ");
				}
			}

			return builder.ToString();
		}
	}
}
