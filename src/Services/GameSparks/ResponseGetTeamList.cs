/*
 * Parses a team search result from the whole script-data dictionary into a TeamSearchResultData. A
 * failed CheckRC or a failed FromJsonDict leaves Result null through FromDefault, and IsValid is
 * set only when the parse succeeds.
 */
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using UnityEngine;

//
// Response to :
//  GetTeam / GetTeamList
//
namespace Services.GameSparks
{
    //
    // Get team response
    //
    public class ResponseGetTeamList : ResponseBase<ResponseGetTeamList>
    {
        public TeamSearchResultData Result = null;


        public ResponseGetTeamList() : base("scriptData", true) { }

        public override ResponseGetTeamList FromDefault()
        {
            Result = null;
            return this;
        }

        public override ResponseGetTeamList FromJsonDict(Dictionary<string, object> dictRoot)
        {
		    if (!CheckRC(dictRoot))
                return FromDefault();

            if ((Result = new TeamSearchResultData()).FromJsonDict(dictRoot) == false)
                return FromDefault();

            IsValid = true;
            return this;
        }
    }
}
