/*
 * Reads a player's overall standing from the "res" object in a GameSparks event response's script
 * data: race name, player count, rank, and whether the rank is temporary. The response becomes
 * valid only when that object exists and holds "raceName"; otherwise it is returned without
 * IsValid being set here.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using GameSparks.Core;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class ResponseGetPlayerOverall : ResponseBase<ResponseGetPlayerOverall>
    {
        public string raceName;
        public int nbPlayers;
        public int rank;
        public bool rankTemporary;

        public ResponseGetPlayerOverall() : base("scriptData", true) { }

        public override ResponseGetPlayerOverall FromDefault()
        {
            return this;
        }

        public override ResponseGetPlayerOverall FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null && eventResponse.ScriptData.ContainsKey("res"))
            {
                GSData gsres = eventResponse.ScriptData.GetGSData("res");
                if (gsres != null)
                {
                    if (gsres.ContainsKey("raceName"))
                    {
                        raceName = gsres.GetString("raceName");
                        // Any count or flag missing from "res" falls back to 0 or false through
                        // the null-coalescing defaults.
                        nbPlayers = gsres.GetInt("nbPlayers") ?? 0;
                        rank = gsres.GetInt("rank") ?? 0;
                        rankTemporary = gsres.GetBoolean("rankTemporary") ?? false;

                        IsValid = true;
                    }
                }
            }

            return this;
        }


        public override string ToString()
        {
            string builder = "GetPlayerOverall:";
            return builder;
        }
    }
}
