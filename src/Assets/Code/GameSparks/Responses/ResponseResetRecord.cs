/*
 * Parses a reset-record reply whose boat state must be present, parse successfully and report
 * itself valid. Any failure sets boatState back to null.
 */
using System.Collections.Generic;

using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseResetRecord : ResponseBase<ResponseResetRecord>
	{
		public DataBoatState boatState;

		////------------------------------------------------------------
		#region constructor - destructor
		public ResponseResetRecord() : base("scriptData", true)
		{
		}
		#endregion

		public override ResponseResetRecord FromDefault()
		{
			boatState = null;
			return this;
		}

		public override ResponseResetRecord FromJsonDict(Dictionary<string, object> dictRoot)
		{
			object tmp;

			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}

			// The conditions run left to right. boatState is assigned inside the chain, so the
			// IsValid test reads the state just parsed, and FromDefault discards it if any step
			// failed.
			if (dictRoot.TryGetValue("boatState", out tmp) == false ||
				tmp == null ||
				(boatState = new DataBoatState()).FromJsonDict(tmp as Dictionary<string, object>) == false ||
				boatState.IsValid == false)
			{
				return FromDefault();
			}
			tmp = null;

			IsValid = true;
			return this;
		}
	}
}
