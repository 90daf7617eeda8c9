/*
 * Parses a country-list reply whose "res" entry holds one dictionary per country. Only entries for
 * which DataCountry.FromJsonDict returns true are kept. IsValid is set right after the RC check,
 * so an empty or non-list "res" still yields a valid response, with an empty Data list.
 */
using System.Collections.Generic;
using System.Text;

namespace Services.GameSparks {

	public class ResponseGetCountries : ResponseBase<ResponseGetCountries> {
		
		public ResponseGetCountries() : base("scriptData", true) { }

		public List<DataCountry> Data;
		
		public override ResponseGetCountries FromDefault() {
			this.Data = new List<DataCountry>();
			return this;
		}

		public override ResponseGetCountries FromJsonDict( Dictionary<string,object> dictRoot ){
			if( !this.CheckRC(dictRoot) ) {
				return FromDefault();
			}

			this.IsValid = true;

			List<object> results = dictRoot["res"] as List<object>;
			if( results == null || results.Count == 0 ) {
				// Resets Data to an empty list while keeping IsValid true.
				return this.FromDefault();
			}

			this.Data = new List<DataCountry>();
			DataCountry data;
			foreach( Dictionary<string,object> result in results ) {
				data = new DataCountry();
				if( data.FromJsonDict(result) ) {
					this.Data.Add(data);
				}
			}

			return this;
		}
		
		/// <summary>
		/// Prints one tab-indented line per country, or "none" when nothing was parsed.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder("Countries : ");
			int countries_count = this.Data == null ? 0 : this.Data.Count;
			if (countries_count > 0) {
				for (int i = 0; i < countries_count; i++) {
					builder.Append("\n\t").Append(this.Data[i].ToString());
				}
			} else {
				builder.Append("\n\tnone");
			}
			return builder.ToString();
		}

	}
}
