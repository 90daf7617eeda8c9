/*
 * When enabled during a race, loads a sponsor image for this object's sponsor type from the
 * current race's data. When a matching link exists, it wires the scale-on-mouse component to open
 * that link behind a redirect warning. Outside a race, or with no URL for this type, the image and
 * that component are left switched off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class RaceSponsorDisplayer : MonoBehaviour
{
	[SerializeField]
	private SponsorUrlType sponsorType;

	private Image sponsorImage;

	private void OnEnable()
	{
		sponsorImage = GetComponent<Image>();
		ButtonScaleOnMouse component = GetComponent<ButtonScaleOnMouse>();
		if (!(sponsorImage == null) && !(Game.Instance == null))
		{
			if (component != null)
			{
				component.enabled = false;
			}
			// Both are switched off first, so a failed check below leaves nothing visible or
			// clickable.
			sponsorImage.enabled = false;
			if (Game.Instance.FSM.CurrState is StateInGame)
			{
				EnterRaceData raceData = (Game.Instance.FSM.CurrState as StateInGame).EnterRaceData;
				// The logo type depends on the raceLogo flag, and every other type on
				// raceBranding.
				if ((sponsorType == SponsorUrlType.logo && raceData.RaceInfos.raceLogo) || (sponsorType != SponsorUrlType.logo && raceData.RaceInfos.raceBranding))
				{
					// The enum member's name is the lookup key, e.g. SponsorUrlType.logo gives
					// "logo".
					string raceSponsorImageUrl = raceData.RaceInfos.GetRaceSponsorImageUrl(Enum.GetName(typeof(SponsorUrlType), sponsorType));
					if (!string.IsNullOrEmpty(raceSponsorImageUrl))
					{
						ImageLoaderOptions options = new ImageLoaderOptions
						{
							isOverrideSprite = true,
							shouldDisableIfEmpty = true,
							shouldPreserveAspect = true
						};
						ImageUtils.LoadImage(this, raceSponsorImageUrl, sponsorImage, options);
						if (component != null)
						{
							// Cleared first so that re-enabling doesn't stack duplicate handlers.
							component.RemoveAllClickListeners();
							if (sponsorType == SponsorUrlType.logo && !string.IsNullOrEmpty(raceData.RaceInfos.raceLogoLink))
							{
								component.AddClickListener(delegate ()
								{
									Constants.OpenURL(raceData.RaceInfos.raceLogoLink, true, Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "Warning"), Game.Instance.Localizator.GetLoc("vro.app.general.externalPage", "You will be redirected to an external page"), "_blank");
								});
								// The component is enabled only when a link exists, so an image
								// without a link isn't clickable.
								component.enabled = true;
							}
							else if (sponsorType != SponsorUrlType.logo && !string.IsNullOrEmpty(raceData.RaceInfos.raceBrandingLink))
							{
								component.AddClickListener(delegate ()
								{
									Constants.OpenURL(raceData.RaceInfos.raceBrandingLink, true, Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "Warning"), Game.Instance.Localizator.GetLoc("vro.app.general.externalPage", "You will be redirected to an external page"), "_blank");
								});
								component.enabled = true;
							}
						}
					}
				}
			}
		}
	}
}
