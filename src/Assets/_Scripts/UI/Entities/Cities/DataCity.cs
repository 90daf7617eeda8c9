using System.Collections.Generic;
using System.Text;

/// <summary>
/// One city entry from a city-list reply, holding the raw id string and the name.
/// </summary>
public struct DataCity {

	public string _id;
	public string name;

	/// <summary>
	/// Converts to the user profile's Local type; a numeric id such as "42" becomes 42, and a
	/// non-numeric one becomes 0.
	/// </summary>
	public UserInfos.Personal.Local ToLocal() {
		UserInfos.Personal.Local local = new UserInfos.Personal.Local();
		if( !int.TryParse(this._id,out local.id) ) {
			local.id = 0;
		}
		local.name = this.name;
		return local;
	}

	/// <summary>
	/// Returns true only when both "_id" and "name" are present and non-null; on false the fields
	/// may be partly filled, and GetCities discards the entry.
	/// </summary>
	public bool FromJsonDict( Dictionary<string,object> dictRoot ){
		if( dictRoot == null ) {
			return false;
		}

		if( dictRoot.TryGetValue("_id",out object tokenValue) && tokenValue != null ) {
			this._id = tokenValue.ToString();
		} else {
			return false;
		}

		if( dictRoot.TryGetValue("name",out tokenValue) && tokenValue != null ) {
			this.name = tokenValue.ToString();
		} else {
			return false;
		}
		
		return true;
	}
	
	public override string ToString() {
		return new StringBuilder("_id : ").Append(this._id).Append(", name : ").Append(this.name).ToString();
	}

}
