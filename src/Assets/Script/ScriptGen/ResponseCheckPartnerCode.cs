/*
 * Reads a partner-code check reply straight from ScriptData rather than from parsed JSON. The
 * reply holds optional credits, a full-pack flag, an optional skin with its boat, and optional
 * branding with a ranking flag. Any failed check, or a reply without ScriptData, resets the fields
 * through FromDefault.
 */
using System.Collections.Generic;


namespace Services.GameSparks
{
    // Cloud Code Script responses
    // DataGen script


    public class ResponseCheckPartnerCode : ResponseBase<ResponseCheckPartnerCode>
    {
        public string skin_id;
        public BoatInfos boatInfo;
        public float? partnerCredits;
        public string branding_id;
        public string branding_name;
        public string branding_parent;
        public bool ranking;
        public bool fullpack;


        public ResponseCheckPartnerCode() : base("scriptData")
        {

        }


        /// <summary>
        /// boatInfo is not reset here, and IsValid is left as it was.
        /// </summary>
        public override ResponseCheckPartnerCode FromDefault()
        {
            skin_id = string.Empty;
            partnerCredits = null;
            branding_id = string.Empty;
            branding_name = string.Empty;
            branding_parent = string.Empty;
            ranking = false;
            fullpack = false;
            return this;
        }


        public override ResponseCheckPartnerCode FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            // With rc checks on, a null ScriptData already fails here, so the else branch below is
            // reached only when checks are off.
            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null)
            {

                partnerCredits = eventResponse.ScriptData.GetFloat("partnerCredits");
                // Non-positive credits count as none: 0 or -3 become null, while 12.5 is kept.
                if (partnerCredits.HasValue && partnerCredits.Value <= 0)
                {
                    partnerCredits = null;
                }

                // Read from the key fullPack; an absent value means false.
                fullpack = eventResponse.ScriptData.GetBoolean("fullPack").GetValueOrDefault(false);

                var skinData = eventResponse.ScriptData.GetGSData("skin");
                if (skinData != null)
                {
                    skin_id = skinData.GetString("id");
                    boatInfo.FromJsonDict((Dictionary<string, object>)skinData.GetGSData("boat").BaseData);
                }
                else
                {
                    skin_id = string.Empty;
                    // With no skin, the id is emptied and boatInfo takes the value its FromDefault
                    // returns.
                    boatInfo = boatInfo.FromDefault();
                }

                var brandingData = eventResponse.ScriptData.GetGSData("branding");
                if (brandingData != null)
                {
                    branding_id = brandingData.GetString("id");
                    branding_name = brandingData.GetString("name");
                    branding_parent = brandingData.GetString("parent");

                    ranking = brandingData.GetBoolean("ranking") ?? false;
                }
                else
                {
                    // Without branding, only ranking is reset; the three branding strings keep
                    // their current values.
                    ranking = false;
                }

                IsValid = true;
                return this;
            }
            else
            {
                return FromDefault();
            }
        }


    }

}
