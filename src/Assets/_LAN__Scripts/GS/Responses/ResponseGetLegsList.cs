/*
 * Parses the legs-list server response into RaceLegInfos objects and applies the global settings
 * it carries. FromJsonDict checks the response code with CheckRC, builds one RaceLegInfos per
 * entry of the res list and drops entries whose own parse fails. It then pushes panic mode,
 * maintenance mode, weather partner data and the lobby branding background URL into
 * Game.ServerSettings, LobbyBrandingBackground, PlayerManager and ReducedModeManager.
 * LegInfosDetails derives a lookup by race and leg from the parsed list.
 */
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;
using UnityEngine;


namespace Services.GameSparks
{
    public class ResponseGetLegsList : ResponseBase<ResponseGetLegsList>
    {
        public List<RaceLegInfos> LegInfos = new List<RaceLegInfos>();
        public bool panicMode;
        public bool maintenance;
        public string brandingLobbyBackground;

        public ResponseGetLegsList() : base("scriptData", true)
        {
        }

        /// <summary>
        /// Built anew on each get, keyed "raceId_legNum" such as "12_3"; two legs with the same
        /// race and leg number make Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, RaceLegInfosDetails> LegInfosDetails
        {
            get
            {
                Dictionary<string, RaceLegInfosDetails> legInfosDetails = new Dictionary<string, RaceLegInfosDetails>();

                int count = this.LegInfos != null ? this.LegInfos.Count : 0;
                RaceLegInfos legInfos;

                for (int i = 0; i < count; i++)
                {
                    legInfos = this.LegInfos[i];

                    // Legs with legNum 0 or below are left out, so single-leg entries parsed with
                    // legNum 0 never appear here.
                    if (legInfos.raceId <= 0 || legInfos.legNum <= 0)
                    {
                        continue;
                    }

                    legInfosDetails.Add(string.Format("{0}_{1}", legInfos.raceId, legInfos.legNum),
                        legInfos.RaceLegInfosDetails);
                }

                return legInfosDetails;
            }
        }

        public override ResponseGetLegsList FromDefault()
        {
            this.LegInfos = new List<RaceLegInfos>();
            this.panicMode = false;
            this.maintenance = false;
            this.brandingLobbyBackground = null;
            return this;
        }

        public override ResponseGetLegsList FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                // A failed response code only resets to defaults: no global settings are changed
                // and IsValid is not set here.
                return FromDefault();
            }

            // A missing or non-list res value counts as zero legs.
            List<object> uselessRes = dictRoot.ContainsKey("res") ? dictRoot["res"] as List<object> : null;

            int countLegs = uselessRes != null ? uselessRes.Count : 0;

            if (countLegs == 0)
            {
                // Resets the fields, but parsing continues so the global flags below are still
                // applied.
                FromDefault();
            }

            this.LegInfos = new List<RaceLegInfos>();
            RaceLegInfos info;

            for (int i = 0; i < countLegs; i++)
            {
                info = new RaceLegInfos();

                // Entries without a parsable raceId are skipped instead of failing the whole
                // response.
                if (!info.FromJsonDict(uselessRes[i] as Dictionary<string, object>))
                {
                    continue;
                }

                this.LegInfos.Add(info);
            }

            // scriptData
            object val;

            if (!dictRoot.TryGetValue("panicMode", out val) || val == null ||
                !bool.TryParse(val.ToString(), out this.panicMode))
            {
                this.panicMode = false;
            }

            if (!dictRoot.TryGetValue("maintenanceMode", out val) || val == null ||
                !bool.TryParse(val.ToString(), out this.maintenance))
            {
                this.maintenance = false;
            }

            if (dictRoot.TryGetValue("brandingLobbyBackground", out val) && val != null)
            {
                this.brandingLobbyBackground = val.ToString();
            }
            else
            {
                this.brandingLobbyBackground = null;
            }

            // Absent weather partner keys overwrite the settings with empty strings rather than
            // keeping earlier values.
            string weatherUrl = dictRoot.TryGetValue("weatherPartnerUrl", out val) && val != null ?
                val.ToString() : string.Empty;

            string weatherLogo = dictRoot.TryGetValue("weatherPartnerLogo", out val) && val != null ?
                val.ToString() : string.Empty;

            Game.ServerSettings.weatherPartnerUrl = weatherUrl;
            Game.ServerSettings.weatherPartnerLogo = weatherLogo;

            // e.g. background "bg.jpg" gives legBrandingDir + "/bg.jpg"; a missing background
            // yields null, which clears the URL on both receivers.
            string url = !string.IsNullOrEmpty(brandingLobbyBackground) ?
                string.Format("{0}/{1}", Game.ServerSettings.legBrandingDir, brandingLobbyBackground) :
                null;

            LobbyBrandingBackground brandingBackgroundURLManager = Singleton<LobbyBrandingBackground>.Instance;
            if (brandingBackgroundURLManager != null)
            {
                brandingBackgroundURLManager.URL = url;
            }

            Game game = Game.Instance;
            PlayerManager playerManager = game != null ? game.PlayerManager : null;

            if (playerManager != null)
            {
                playerManager.BrandedBackgroundImageUrl = url;
            }

            ReducedModeManager reducedModeManager = game != null ? game.ReducedModeManager : null;

            if (reducedModeManager != null)
            {
                // panicMode switches the game into reduced mode, and its absence switches back to
                // normal.
                reducedModeManager.CurrentMode = this.panicMode ?
                    ReducedModeManager.Mode.Reduced : ReducedModeManager.Mode.Normal;
            }

            Game.ServerSettings.maintenanceMode = this.maintenance;

            val = null;

            // Marked valid only after every side effect above has been applied.
            this.IsValid = true;

            return this;
        }

        public override string ToString()
        {
            // Output has the form "{ [leg, leg] }", joining each RaceLegInfos.ToString with ", ".
            StringBuilder sb = new StringBuilder("{ [");
            int count = this.LegInfos != null ? this.LegInfos.Count : 0;

            for (int i = 0; i < count; i++)
            {
                if (i == 0)
                {
                    sb.Append(this.LegInfos[i].ToString());
                }
                else
                {
                    sb.AppendFormat(", {0}", this.LegInfos[i].ToString());
                }
            }

            return sb.Append("] }").ToString();
        }
    }
}
