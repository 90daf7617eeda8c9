/*
 * Shows a country flag on the attached Image by loading a remote PNG whose URL is built from the
 * resolution and the upper-cased country code. SetFlag only changes the code and clears the image.
 * Loading happens in OnEnable when auto-loading is on or Load has asked for it, and only while no
 * flag is loaded. The load callback marks the flag as loaded.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FlagDisplayer : MonoBehaviour
{
    [SerializeField]
    private Constants.FlagResolution flagResolution = Constants.FlagResolution.FR64;

    [SerializeField]
    private string countryCode;

    [SerializeField]
    private bool m_shouldUseOverrideSprite;

    [SerializeField]
    private bool m_autoLoad = true;

    private Image m_countryImg;

    private bool m_hasPushLoad;

    public bool IsFlagLoaded { get; private set; }

    private Image _CountryImage
    {
        get
        {
            if (m_countryImg == null)
            {
                m_countryImg = GetComponent<Image>();
            }
            return m_countryImg;
        }
    }

    private void OnEnable()
    {
        if (m_autoLoad || m_hasPushLoad)
        {
            if (!IsFlagLoaded && !string.IsNullOrEmpty(countryCode))
            {
                // Clears the request, so a later re-enable reloads only through auto-loading or
                // another Load call.
                m_hasPushLoad = false;
                _LoadFlag();
            }
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void Load(string countryCode)
    {
        SetFlag(countryCode);
        m_hasPushLoad = true;
        // If the component is not active and enabled, the load waits for the next OnEnable.
        if (isActiveAndEnabled)
        {
            OnEnable();
        }
    }

    public void SetFlag(string countryCode)
    {
        // Setting the same non-null code again keeps the current image and loaded state; a null
        // code always clears them.
        if (countryCode != null && this.countryCode == countryCode)
        {
            return;
        }
        this.countryCode = countryCode;
        IsFlagLoaded = false;
        if (m_shouldUseOverrideSprite)
        {
            _CountryImage.overrideSprite = null;
        }
        else
        {
            _CountryImage.sprite = null;
        }
    }

    private void _LoadFlag()
    {
        string url = $"{Constants.REMOTE_FLAGS_BASE_IMG_URL}/{(int)flagResolution}/{countryCode.ToUpper()}.png";
        ImageUtils.LoadImage(this, url, _CountryImage, new ImageLoaderOptions
        {
            isOverrideSprite = m_shouldUseOverrideSprite,
            callback = _OnFlagLoaded,
            shouldCallCallbackOnFailure = true,
            shouldDisableIfEmpty = (!m_shouldUseOverrideSprite)
        });
    }

    private void _OnFlagLoaded(Texture2D tex)
    {
        // Set without inspecting tex, so it records that the load attempt finished.
        IsFlagLoaded = true;
    }
}
