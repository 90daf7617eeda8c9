/*
 * Parses a team-creation reply into the team data found under teamInfos.
 */
using System.Collections.Generic;


namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseCreateTeam : ResponseBase<ResponseCreateTeam>
    {
        public TeamBasicData TeamData;


        public ResponseCreateTeam() : base("scriptData")
        {

        }

        public override ResponseCreateTeam FromDefault()
        {
            // A null TeamData marks a reply that failed.
            TeamData = null;
            return this;
        }


        public override ResponseCreateTeam FromJsonDict(Dictionary<string, object> dictRoot)
        {

            if (!CheckRC(dictRoot))
                return FromDefault();

            string teamInfoNode = "teamInfos";
            // Unlike most replies here, a missing teamInfos node or a failed parse makes the reply
            // invalid: TeamData becomes null and IsValid is not set.
            if (!dictRoot.ContainsKey(teamInfoNode) || !(TeamData = new TeamBasicData()).FromJsonDict(dictRoot[teamInfoNode] as Dictionary<string, object>))
                return FromDefault();

            IsValid = true;
            return this;
        }


    }

}
