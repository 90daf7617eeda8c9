/*
 * Shows a popup describing what a checked partner code grants: credits, a full pack, a boat skin
 * and special ranking entry. Open rejects any payload that is not a partner-code response, and
 * _Setup then toggles each panel from the response fields and fills only the visible ones. The
 * boat panel loads a model from an asset bundle, or uses a default boat, and applies the skin
 * texture to a 3D display found in the scene by tag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupPartnerCode : OverlayPopupBase
{
	//PANELS
    [SerializeField]
    GameObject creditPanel;
    [SerializeField]
    GameObject fullpackPanel;
	[SerializeField]
    GameObject boatPanel;
	[SerializeField]
    GameObject rankingPanel;
	
	//CONTENT
	[SerializeField]
	Text brandingNameLabel;	
	[SerializeField]
	Text creditNb;
	[SerializeField]
	Text rankingLabel;
	
	//SEPARATOR
	[SerializeField]
    GameObject creditSeparator;
    [SerializeField]
    GameObject fullpackSeparator;
    [SerializeField]
    GameObject boatSeparator;
	
	[SerializeField]
	BoatDisplay defaultBoat;
	
	Services.GameSparks.ResponseCheckPartnerCode baseData;

    Boat3DDisplay boat3D;

    /// <summary>
    /// Looks up the display by its scene tag and caches it once found; while nothing carries the
    /// tag, every access searches again and yields null.
    /// </summary>
    Boat3DDisplay Boat3D
    {
        get
        {
            if (boat3D == null)
            {
                GameObject obj = GameObject.FindGameObjectWithTag("BoatPrep3D");
                if (obj != null)
                {
                    boat3D = obj.GetComponent<Boat3DDisplay>();
                }
            }
            return boat3D;
        }
    }


    public override void Open(object data, float delayS = 0)
    {
        // A missing or wrongly typed payload leaves the popup unopened, without calling the base
        // Open.
        if (data == null || !(data is Services.GameSparks.ResponseCheckPartnerCode))
        {
            return;
        }

        base.Open(data, delayS);
    }

    protected override IEnumerator _Setup(object data = null)
    {
        if (data != null && data is Services.GameSparks.ResponseCheckPartnerCode)
        {
            baseData = (Services.GameSparks.ResponseCheckPartnerCode)data;

            brandingNameLabel.text = baseData.branding_name;

            bool hasCredits = baseData.partnerCredits != null;
            bool hasBoat = !string.IsNullOrEmpty(baseData.skin_id);
            bool hasRanking = baseData.ranking;
            bool hasFullpack = baseData.fullpack;

            // The credit and full-pack separators appear when a boat or ranking panel follows,
            // even when their own panel is hidden.
            creditSeparator.SetActive(hasBoat||hasRanking);
            fullpackSeparator.SetActive(hasBoat||hasRanking);
            boatSeparator.SetActive(hasRanking);
            creditPanel.SetActive(hasCredits);
            boatPanel.SetActive(hasBoat);
            rankingPanel.SetActive(hasRanking);
            fullpackPanel.SetActive(hasFullpack);
            

            if (hasCredits)
            {
                SetupCreditPanel();
            }

            if (hasBoat)
            {
                SetupBoatPanel();
            }

            if (hasRanking)
            {
                SetupRankingPanel();
            }
        }

        // Panels are filled synchronously; the base coroutine runs afterwards.
        return base._Setup(data);
    }
	
	void SetupCreditPanel()
    {       
		// Only reached when partnerCredits is non-null, so the cast has a value.
		creditNb.text = VRStringUtils.FormatInt((int)baseData.partnerCredits);
    }

    void SetupBoatPanel()
    {       
		if (!string.IsNullOrEmpty(baseData.boatInfo.assetBundle))
		{
			// The bundle load is asynchronous, so the model and skin are applied later, in the
			// callback.
			StartCoroutine(Game.Instance.BundleManager.LoadGameObjectCoroutine(baseData.boatInfo.assetBundle, baseData.boatInfo.BundleGameObjectName, delegate(GameObject go)
			{
				OnBoatGameObject(go, baseData.skin_id);
			}));
		}
		else if (defaultBoat != null)
		{
			OnBoatGameObject(defaultBoat.gameObject, baseData.skin_id);
		}
		else
		{
			Debug.LogError("Loading default boat failed: none found");
		}
    }

    void OnBoatGameObject(GameObject loadedBoat, string skin_id)
    {
        if (loadedBoat != null)
        {
            Boat3D.SetModel(loadedBoat, float.NaN, true, true);
        }

        // The skin texture is still attempted when no model was loaded, and is skipped if
        // FromDefault fails for this id.
        BoatSkin boatSkin = new BoatSkin();

        if (boatSkin.FromDefault(skin_id))
        {
            Boat3D.SetTexture(boatSkin.TextureSD);
        }
    }
	
	void SetupRankingPanel()
    {       
		if (string.IsNullOrEmpty(baseData.branding_parent))
		{
			rankingLabel.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.information.brandingSpecialRankingSingle", "La participation aux classement spéciaux <size=28><b>“{0}”</b></size>"), baseData.branding_name);
		}
		else
		{
			string defaultFormat = "La participation aux classement spéciaux <size=28><b>“{0}”</b></size>\net\n<size=28><b>“{1}”</b></size>";
			string format = Game.Instance.Localizator.GetLoc("vro.app.information.brandingSpecialRankingSingle", defaultFormat);
			// Any localized text lacking a {1} placeholder is replaced by the two-name default, so
			// the parent name is always shown.
			rankingLabel.text = string.Format(format != null && format.Contains("{1}") ? format : defaultFormat, baseData.branding_name, baseData.branding_parent);
		}
    }
}
