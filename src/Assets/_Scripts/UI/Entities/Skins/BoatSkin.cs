/*
 * Describes boat skins and their skippers as read from server dictionaries. BoatSkin.FromJsonDict
 * requires _id and name, copies the display object as strings, and reads an optional skipper and a
 * price. Its URL properties join the server's boatSkinDir, the skin id and a fixed file suffix.
 * When a BoatSkipper's name is empty, it shows the local player's display name and country
 * instead.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public struct BoatSkipper {

	public string name;
	public string country;

    public string DisplayedName
    {
        get
        {
			if (string.IsNullOrEmpty(this.name)) {
				return Game.Instance.PlayerDetails.DisplayName;
			} else {
				return this.name;
			}
		}
    }
	
	public string DisplayedCountry
	{
		get
		{
			if(string.IsNullOrEmpty(this.name)) {
				return Game.Instance.PlayerDetails.country;
			} else {
				return this.country;
			}
		}
	}

    /// <summary>
    /// Both name and country are required. False is returned at the first missing or null one,
    /// which can happen after name has already been set.
    /// </summary>
    internal bool FromJsonDict ( Dictionary<string,object> dictRoot ) {

		if( dictRoot.TryGetValue("name",out object tokenValue) && tokenValue != null ) {
			this.name = tokenValue.ToString();
		} else {
			return false;
		}

		if( dictRoot.TryGetValue("country",out tokenValue) && tokenValue != null ) {
			this.country = tokenValue.ToString();
		} else {
			return false;
		}
		
		return true;
	}
}


public struct BoatSkin {

	public string _id;
	public string name;
	public Dictionary<string,string> display;
	public BoatSkipper skipper;
	public int price;
	
	public string TeamIcon
	{
		get{ return GetImageUrl("TeamIcon.png");}
	}

	public string SkipperIcon
	{
		get { return GetImageUrl("Skipper.jpg");}
	}

	public string TextureSD
	{
		get { return GetImageUrl("BoatSD.png");}
	}

	public string TextureHD
	{
		get { return GetImageUrl("BoatHD.png");}
	}

	/// <summary>
	/// The result is clamped at zero, so price 300 with discount 500 gives 0 rather than -200.
	/// </summary>
	public int DiscountedPrice(int discount)
	{
		return Mathf.Max(0, this.price-discount);
	}

	public string Color(int index)
	{
		// Index 2 builds the key "color2". A missing key gives null.
		string key = "color%index%".Replace("%index%", index.ToString());
		
		if(this.display.ContainsKey(key))
			return this.display[key];

		return null;
	}

	/// <summary>
	/// For example, boatSkinDir "skins", _id "a1" and suffix "BoatHD.png" give
	/// "skins/a1_BoatHD.png". The result is null when the directory or the id is null.
	/// </summary>
	private string GetImageUrl(string suffix)
	{
		if (Game.ServerSettings.boatSkinDir != null && _id != null)
		{
			return Game.ServerSettings.boatSkinDir + "/" + _id + "_" + suffix;
		}
		return null;
		
	}

	/// <summary>
	/// Sets every field to an empty value, so Color, ToString and the URL properties can run on a
	/// skin that has only an id.
	/// </summary>
	internal bool FromDefault(string id) {
		this._id = id;
		this.name = string.Empty;
		this.display = new Dictionary<string,string>();
		this.skipper = new BoatSkipper();
		this.price = 0;
		
		return true;
	}

    internal bool FromJsonDict ( Dictionary<string,object> dictRoot ) {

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


		// display is always replaced with a new dictionary, so it is empty rather than null when
		// the key is missing or is not a dictionary.
		this.display = new Dictionary<string,string>();

		if( dictRoot.ContainsKey("display") ) {
			Dictionary<string,object> displayDict = dictRoot["display"] as Dictionary<string,object>;
			if( displayDict != null ) {
				foreach( KeyValuePair<string,object> pair in displayDict ) {
						this.display.Add(pair.Key,pair.Value.ToString());
				}
			}
		}


		// A fresh skipper is created before parsing, so a partial parse keeps only the fields read
		// so far. When the key is missing, the previous skipper stays.
		if (dictRoot.ContainsKey("skipper")) {
			this.skipper = new BoatSkipper();
			this.skipper.FromJsonDict(dictRoot["skipper"] as Dictionary<string, object>);
		}
		
		// A missing, null or non-integer price becomes 0.
		if( !dictRoot.TryGetValue("price",out tokenValue) || tokenValue == null || !int.TryParse(tokenValue.ToString(),out this.price) ) {
			this.price = 0;
		}
		
		return true;
	}

	public override string ToString () {
		StringBuilder builder = new StringBuilder("Skin ").Append(this._id);
		builder.Append("\n\t ").Append("name: ").Append(this.name);
		builder.Append("\n\t ").Append("display: ");
				
		foreach( KeyValuePair<string,string> pair in this.display ) {	
			builder.Append("\n\t ").Append("* "+pair.Key + " : "+ pair.Value);
		}
		
		builder.Append("\n\t ").Append("skipper: ").Append(this.skipper.name).Append(" (" + this.skipper.country + ")");
		builder.Append("\n\t ").Append("price: ").Append(this.price.ToString());
		builder.Append("\n\t ").Append("Texture HD: ").Append(TextureHD);
		builder.Append("\n\t ").Append("Texture SD: ").Append(TextureSD);
		return builder.ToString();
	}
}
