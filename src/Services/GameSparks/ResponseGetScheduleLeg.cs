/*
 * Reads a leg schedule: the list of RaceLegInfos in the "res" array of a script-data dictionary.
 * ToString writes the entries comma-separated between "{ [" and "] }".
 */
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;
using GameSparks.Api.Requests;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseGetScheduleLeg : ResponseBase<ResponseGetScheduleLeg>
		{
        public List<RaceLegInfos> LegSchedule = new List<RaceLegInfos>();

        public ResponseGetScheduleLeg() : base("scriptData", true) { }

        public override ResponseGetScheduleLeg FromDefault()
        {
            LegSchedule = new List<RaceLegInfos>();
			return this;
		}

        public override ResponseGetScheduleLeg FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            List<object> objList = dictRoot.ContainsKey("res") ? dictRoot["res"] as List<object> : null;
            int cnt = objList != null ? objList.Count : 0;
            // A missing, non-list or empty "res" returns FromDefault with an empty schedule and
            // without setting IsValid.
            if (cnt == 0)
                return FromDefault();

            LegSchedule = new List<RaceLegInfos>();
            RaceLegInfos race;
            for (int i = 0; i < cnt; i++)
            {
                race = new RaceLegInfos();
                // Entries whose FromJsonDict fails are skipped; IsValid is still set even when
                // every entry was skipped.
                if (!race.FromJsonDict(objList[i] as Dictionary<string, object>))
                    continue;
                LegSchedule.Add(race);
            }

            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("{ [");
            int cnt = LegSchedule != null ? LegSchedule.Count : 0;
            for (int i = 0; i < cnt; i++)
            {
                // Entries A and B give "{ [A, B] }", and no entries give "{ [] }".
                if (i == 0)
                    builder.Append(LegSchedule[i].ToString());
                else
                    builder.AppendFormat(", {0}", LegSchedule[i].ToString());
            }
            builder.Append("] }");
            return builder.ToString();
        }
    }
}
