/*
 * Parses a team's extended data from the whole script-data dictionary. When CheckRC or
 * TeamExtendedData.FromJsonDict fails, FromDefault sets Data to null, so Data is non-null only
 * after a successful parse.
 */
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;

//
// Response to :
//  GetTeam / GetTeamList
//
namespace Services.GameSparks
{
	//
	// Get team response
	//
	public class ResponseGetTeam : ResponseBase<ResponseGetTeam>
	{
        public TeamExtendedData Data = null;



        public ResponseGetTeam() : base("scriptData", true) { }

        public override ResponseGetTeam FromDefault()
        {
            Data = null;
			return this;
		}

        public override ResponseGetTeam FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            if ((Data = new TeamExtendedData()).FromJsonDict(dictRoot) == false)
                return FromDefault();

            IsValid = true;
            return this;
        }
    }
}
