using System.Collections.Generic;

namespace Services.GameSparks
{
	// Response to Game_GetWeather : { "weather" : { "precipIntensity" : { time, value }, "temperature" : {...}, "cloudCover" : {...} } }
	public class ResponseGetWeather : ResponseBase<ResponseGetWeather>
	{
		public DataWeather weather = null;

		public ResponseGetWeather() : base("scriptData", true) { }

		public override ResponseGetWeather FromDefault()
		{
			weather = new DataWeather();
			weather.FromDefault();
			return this;
		}

		public override ResponseGetWeather FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
				return FromDefault();

			object weatherObj;
			Dictionary<string, object> weatherDict = dictRoot.TryGetValue("weather", out weatherObj) ? weatherObj as Dictionary<string, object> : null;
			if (weatherDict == null)
				return FromDefault();

			weather = new DataWeather();
			weather.FromJsonDict(weatherDict);
			IsValid = true;
			return this;
		}
	}
}
