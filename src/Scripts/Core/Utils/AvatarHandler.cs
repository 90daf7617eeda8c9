/*
 * Loads an avatar into a UI Image, from Gravatar when a hash is given and otherwise from a
 * fallback URL. TryLoad shows DEFAULT_AVATAR, builds the URL, and starts ImageUtils.LoadImage as a
 * coroutine on the given MonoBehaviour. _OnAvatarReceived then sets the sprite, the override
 * sprite and the optional label text. IsLoaded becomes true once a load finishes or is skipped,
 * and ClearImage sets it back to false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class AvatarHandler
{   public static Sprite DEFAULT_AVATAR = Resources.Load<Sprite>("Images/avatar_default");

    private MonoBehaviour currentState;
    private Image image;
    private string pict;
    private string hash;
    private string defaultUrl;
    private Text label;
    private bool m_shouldCacheRuntime;

    public bool IsLoaded { get; private set; }

    /// <summary>
    /// With doLoad false, the default avatar is shown and no request is made.
    /// </summary>
    public AvatarHandler(MonoBehaviour _currentState, Image _image, string _hash, string _pict = "default", Text _label = null, bool doLoad = true, bool shouldCacheRuntime = false, string _defaultImageUrl = null) {
        currentState = _currentState;
        image = _image;
        pict = _pict;
        hash = _hash;
        label = _label;
        defaultUrl = _defaultImageUrl;
        m_shouldCacheRuntime = shouldCacheRuntime;

        IsLoaded = false;

        if (doLoad) {
            TryLoad();
        } else if (image != null) {
            image.overrideSprite = null;
            image.sprite = DEFAULT_AVATAR;
        }
    }

    public bool TryLoad() {
        // Without an image or a coroutine host there is nothing to load into, so the handler
        // reports itself loaded and returns false.
        if(image == null) {
            IsLoaded = true;
            return false;
        }
        image.overrideSprite = null;
        image.sprite = DEFAULT_AVATAR;

        if(currentState == null) {
            IsLoaded = true;
            return false;
        }

        // Example: a hash with an empty pict asks Gravatar for a 128px identicon fallback. A hash
        // with a non-empty pict uses d=404, so a missing avatar comes back as a failure. No hash
        // means the fallback URL is used.
        string baseUrl = string.IsNullOrEmpty(hash) ? null : string.IsNullOrEmpty(pict) ? "{0}?s=128&d=identicon&r=PG" : "{0}?s=128&d=404";

        string url = null;
        if(baseUrl == null) {
            if (string.IsNullOrEmpty(defaultUrl)
                || (defaultUrl = defaultUrl.Trim()).Length == 0) {
                IsLoaded = true;
                return false;
            }

            url = defaultUrl;
        } else {
            var builder = new StringBuilder("https://www.gravatar.com/avatar/");
            url = builder.AppendFormat(baseUrl, hash).ToString();
        }

        if(label != null) {
            // The label is emptied while the request runs and is refilled in _OnAvatarReceived.
            label.text = string.Empty;
        }

        // Storage caching is off, and runtime caching follows the constructor flag.
        currentState.StartCoroutine(ImageUtils.LoadImage(url, _OnAvatarReceived, storageDisabled:true, shouldCacheRuntime:m_shouldCacheRuntime, useThumbnail:false));
        return true;
    }

    private void _OnAvatarReceived(Texture2D tex) {
        bool isNotNull = tex != null;

        // The base sprite always comes from Resources "Images/avatar_" + pict. A downloaded
        // texture is laid over it as overrideSprite.
        Sprite spr = Resources.Load<Sprite>("Images/avatar_" + pict);
        image.sprite = spr;
        if (isNotNull) {
            // Uses the full texture, with its pivot at the centre.
            var temp = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            image.overrideSprite = temp;

            if(label != null) {
                // Both label texts are looked up through Game.Instance.Localizator.
                label.text = Game.Instance.Localizator.GetLoc("vro.app.user.AvatarModifyLabel", "Vous pouvez modifier votre avatar directement sur gravatar.com");
            }
        } else {
            image.overrideSprite = null;

            if (label != null) {
                label.text = Game.Instance.Localizator.GetLoc("vro.app.user.AvatarCreateLabel", "Creez vous un avater personnalise sur gravatar.com");
            }
        }

        IsLoaded = true;
    }

    public void ClearImage() {
        if(image != null) {
            image.overrideSprite = null;
            image.sprite = DEFAULT_AVATAR;
        }
        IsLoaded = false;
    }
    
}
