/*
 * Builds the list of DataRegion entries from the "res" array of a script-data dictionary. Only
 * entries whose FromJsonDict succeeds are kept; ToString prints one region per line, or "none".
 */
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;
using GameSparks.Api.Requests;
using UnityEngine;

namespace Services.GameSparks
{
    //
    // Regions response
    //
    public class ResponseGetRegions : ResponseBase<ResponseGetRegions>
    {
        public List<DataRegion> Data;


        public ResponseGetRegions() : base("scriptData", true) { }

        public override ResponseGetRegions FromDefault()
        {
            Data = new List<DataRegion>();
            return this;
        }

        public override ResponseGetRegions FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            // Set before the list is checked, so an empty or non-list "res" still returns a valid
            // response, with an empty Data from FromDefault.
            IsValid = true;

            List<object> regionList = dictRoot["res"] as List<object>;
            if (regionList == null || regionList.Count == 0)
                return FromDefault();

            Data = new List<DataRegion>();
            DataRegion dataRegion;
            // Each element is cast to a dictionary; regions that fail to parse are left out.
            foreach (Dictionary<string, object> dictRegion in regionList)
            {
                dataRegion = new DataRegion();
                if(dataRegion.FromJsonDict(dictRegion))
                    Data.Add(dataRegion);
            }

            return this;
        }
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("Regions : ");
            // A null Data prints as "none", the same as an empty list.
            int cnt = Data == null ? 0 : Data.Count;
            if (cnt > 0)
            {
                for (int i = 0; i < cnt; i++)
                {
                    builder.Append("\n\t").Append(Data[i].ToString());
                }
            }
            else
            {
                builder.Append("\n\tnone");
            }

            return builder.ToString();
        }
    }
}
