/*
 * Parses a city-list reply whose "res" entry holds one dictionary per city. Each entry goes
 * through DataCity.FromJsonDict, and entries missing _id or name are dropped. IsValid is set as
 * soon as the RC check passes, so an empty or non-list "res" still gives a valid response with an
 * empty Data list.
 */
using System.Collections.Generic;
using System.Text;

namespace Services.GameSparks {

	public class ResponseGetCities : ResponseBase<ResponseGetCities> {
		
		public ResponseGetCities() : base("scriptData", true) { }

		public List<DataCity> Data;
		
		public override ResponseGetCities FromDefault() {
			this.Data = new List<DataCity>();
			return this;
		}

		public override ResponseGetCities FromJsonDict( Dictionary<string,object> dictRoot ){
			if( !this.CheckRC(dictRoot) ) {
				return FromDefault();
			}

			this.IsValid = true;

			List<object> results = dictRoot["res"] as List<object>;
			if( results == null || results.Count == 0 ) {
				// FromDefault only swaps in an empty list, so the IsValid set above stays true.
				return this.FromDefault();
			}

			this.Data = new List<DataCity>();
			DataCity data;
			foreach( Dictionary<string,object> result in results ) {
				data = new DataCity();
				// DataCity is a struct; it is filled in place on the local copy and then copied
				// into the list.
				if( data.FromJsonDict(result) ) {
					this.Data.Add(data);
				}
			}

			return this;
		}
		
		/// <summary>
		/// Prints one tab-indented line per city, or "none" when the list is null or empty.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder("Cities : ");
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
