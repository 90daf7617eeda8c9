/*
 * Shows an end-of-race shop popup. _Setup takes an EndRaceShopData, fills the localized
 * description and resolves the shop link for the current language. It then loads the banner image
 * in a coroutine while a loading icon is visible. _OnImageLoaded hides the icon and applies the
 * texture, and the shop button opens the resolved link behind a localized warning.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupEndRaceShop : OverlayPopupBase
{
    public struct EndRaceShopData
    {
        public EndRaceShopData(string _shopUrl, string _shopImageUrl, string _shopDescKey)
        {
            shopUrl = _shopUrl;
            shopImageUrl = _shopImageUrl;
            shopDescKey = _shopDescKey;
        }
        public string shopUrl;
        public string shopImageUrl;
        public string shopDescKey;
    }
    [SerializeField] Text desc;
    [SerializeField] Image image;
    [SerializeField] GameObject iconLoading;
    string url;

    protected override IEnumerator _Setup(object data = null)
    {
        if (data != null && data is EndRaceShopData)
        {
            EndRaceShopData d = (EndRaceShopData)data;
            desc.text = Game.Instance.Localizator.GetLoc(d.shopDescKey, string.Empty);
            // Every "[LANG]" in the configured link becomes the current language code, so one URL
            // serves all languages.
            url = d.shopUrl.Replace("[LANG]", Game.Instance.Localizator.CurrentLanguage);
            iconLoading.SetActive(true);
            StartCoroutine(ImageUtils.LoadImage(d.shopImageUrl, _OnImageLoaded, true));
            return base._Setup(data);
        }
        else
        {
            // Data of any other type, or null, closes the popup at once, yet base setup still runs
            // below.
            Close();
        }
        return base._Setup(data);
    }

    void _OnImageLoaded(Texture2D texture)
    {
        iconLoading.SetActive(false);
        // A null texture still hides the loading icon and leaves the image unchanged.
        if (texture != null)
        {
            ImageUtils.SetTextureToImage(texture, image);

        }
    }

    public void OnShopButtonClick()
    {
        Constants.OpenURL(url, true, Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "Warning"),
             Game.Instance.Localizator.GetLoc("vro.app.general.externalPage", "You will be redirected to an external page"));
    }
}
