using System.Collections.Generic;

namespace Services.GameSparks
{
	/// <summary>
	/// Stop of a record attempt (Game_StopAttempt): the boat state back at the port.
	/// </summary>
	public class ResponseStopRecordAttempt : ResponseBase<ResponseStopRecordAttempt>
	{
		public DataBoatState boatState;

		public ResponseStopRecordAttempt() : base("scriptData", true)
		{
		}

		public override ResponseStopRecordAttempt FromDefault()
		{
			boatState = null;
			return this;
		}

		public override ResponseStopRecordAttempt FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			object tmp;
			if (dictRoot.TryGetValue("boatState", out tmp) == false ||
				tmp == null ||
				(boatState = new DataBoatState()).FromJsonDict(tmp as Dictionary<string, object>) == false ||
				boatState.IsValid == false)
			{
				return FromDefault();
			}

			IsValid = true;
			return this;
		}
	}
}
