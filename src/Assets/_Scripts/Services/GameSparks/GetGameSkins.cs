/*
 * Parses the boat-skin shop reply: a "discount" number and a "res" list of skins. Each "res" entry
 * goes through BoatSkin.FromJsonDict and is kept only if that returns true. The skins list is
 * rebuilt only when "res" exists. Otherwise it keeps whatever it held before.
 */
using System.Collections.Generic;
using System.Text;

namespace Services.GameSparks {
	public class ResponseGetGameSkins : ResponseBase<ResponseGetGameSkins> {

		public ResponseGetGameSkins() : base("scriptData", true) { }

		public List<BoatSkin> skins;
		public int discount;
		
		public override ResponseGetGameSkins FromDefault() {
			this.skins = new List<BoatSkin>();
			this.discount = 0;
			return this;
		}

		public override ResponseGetGameSkins FromJsonDict (Dictionary<string, object> dictRoot) {
			if( !this.CheckRC(dictRoot) ) {
				return this.FromDefault();
			}

			// Parsed as a float and then truncated, so "12.9" becomes 12; a missing key gives 0.
			this.discount = dictRoot.TryGetValue("discount", out object tokenValue) ? (int) float.Parse(tokenValue.ToString()) : 0;

			if (dictRoot.ContainsKey("res")) {
			
				this.skins = new List<BoatSkin>();
				List<object> res = dictRoot["res"] as List<object>;
				foreach (object token in res) {
					BoatSkin info = new BoatSkin();
					if (info.FromJsonDict(token as Dictionary<string, object>)) {
						skins.Add(info);
					}
				}
			}
			
			this.IsValid = true;
			return this;
		}

        /// <summary>
        /// Lists each skin on its own indented line.
        /// </summary>
        public override string ToString ()
        {
			StringBuilder builder = new StringBuilder("Game Skins : ");
			foreach( BoatSkin bi in this.skins ) {
				builder.Append("\n\t|_").Append( bi.ToString() );
			}
			return builder.ToString();
        }
    }
}
