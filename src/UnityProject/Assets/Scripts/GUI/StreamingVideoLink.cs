/*
 * Shows a thumbnail for a YouTube, Dailymotion or Vimeo link on a button and opens the link when
 * the button is clicked. Setting URL starts _Load, which follows redirects on a background task,
 * overwrites m_url with the final address or null, and then picks a site by a substring of that
 * address. The id is cut from the address, and a thumbnail is either fetched directly (YouTube) or
 * read from a JSON API reply first. Every successful image ends in _OnThumbnail. A failed redirect
 * lookup or id cut ends in _OnError, which restores the default look.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Net;

public class StreamingVideoLink : MonoBehaviour {
    /// <summary>
    /// Placeholder in each URL template, replaced by the extracted video id.
    /// </summary>
    private const string VIDEO_ID_REPLACEMENT = "%videoId%";

    private const string YOUTUBE_URL_PART = "www.youtube.com/watch?v=";
    private const string YOUTUBE_ID_START = "=";
    private const string YOUTUBE_ID_END = "&";
    private const string YOUTUBE_THUMBNAIL_URL = "http://img.youtube.com/vi/" + VIDEO_ID_REPLACEMENT + "/maxresdefault.jpg";

    private const string DAILYMOTION_THUMBNAIL_API_URL = "https://api.dailymotion.com/video/" + VIDEO_ID_REPLACEMENT + "?fields=thumbnail_720_url&thumbnail_ratio=widescreen";
    private const string DAILYMOTION_URL_PART = "www.dailymotion.com/video/";
    private const string DAILYMOTION_ID_START = "www.dailymotion.com/video/";
    private const string DAILYMOTION_ID_END = "&";

    private const string VIMEO_API_URL = "http://vimeo.com/api/v2/video/" + VIDEO_ID_REPLACEMENT + ".json?fields=";
    private const string VIMEO_URL_PART = "vimeo.com/";
    private const string VIMEO_ID_START = "vimeo.com/";
    private const string VIMEO_ID_END = "&";

    [SerializeField]
    private Button m_btn;
    [SerializeField]
    private string m_url = null; //if null no video, else try to show

    [SerializeField]
    private Color m_defaultColor;

    /// <summary>
    /// Each assignment starts a new load, and m_url is overwritten again when the redirect lookup
    /// finishes.
    /// </summary>
    public string URL { get { return m_url; } set { m_url = value; StartCoroutine(_Load()); } }

    void Awake()
    {
        m_btn.onClick.AddListener(_onClick);
    }

    private IEnumerator _Load()
    {
        // the redirects are followed off the game loop, which waits for them
        var resolving = System.Threading.Tasks.Task.Run(() => _ToFullLengthURL(ref m_url));
        // WaitUntil re-checks once per frame, so _Load resumes on the main thread after the task
        // ends.
        yield return new WaitUntil(() => resolving.IsCompleted);
        // m_url is null here when no link was set or the redirect lookup failed.
        if (m_url == null)
        {
            _OnError();
            yield break;
        }

        int startIndex, endIndex;

        //youtube
        if (m_url.Contains(YOUTUBE_URL_PART))
        {
            // If the marker were absent, IndexOf would return -1, so for the one-character '=' the
            // start becomes 0, which the check below rejects.
            startIndex = m_url.IndexOf(YOUTUBE_ID_START) + YOUTUBE_ID_START.Length;
            // When there is no '&' (-1) or it lies before the id, the id is the rest of the
            // address.
            endIndex = m_url.IndexOf(YOUTUBE_ID_END);
            if (startIndex <= 0)
            {
                _OnError();
                yield break;
            }
            StartCoroutine(ImageUtils.LoadImage(YOUTUBE_THUMBNAIL_URL.Replace(VIDEO_ID_REPLACEMENT, (endIndex > startIndex) ? m_url.Substring(startIndex, endIndex - startIndex) : m_url.Substring(startIndex)), _OnThumbnail));
        }

        //dailymotion
        else if (m_url.Contains(DAILYMOTION_URL_PART))
        {
            startIndex = m_url.IndexOf(DAILYMOTION_ID_START) + DAILYMOTION_ID_START.Length;
            endIndex = m_url.IndexOf(DAILYMOTION_ID_END);
            if (startIndex <= 0)
            {
                _OnError();
                yield break;
            }
            StartCoroutine(_LoadDailyMotionThumbnail((endIndex > startIndex) ? m_url.Substring(startIndex, endIndex - startIndex) : m_url.Substring(startIndex)));
        }

        //vimeo
        else if (m_url.Contains(VIMEO_URL_PART))
        {
            startIndex = m_url.IndexOf(VIMEO_ID_START) + VIMEO_ID_START.Length;
            endIndex = m_url.IndexOf(VIMEO_ID_END);
            if (startIndex <= 0)
            {
                _OnError();
                yield break;
            }
            StartCoroutine(_LoadVimeoThumbnail((endIndex > startIndex) ? m_url.Substring(startIndex, endIndex - startIndex) : m_url.Substring(startIndex)));
        }
    }

    /// <summary>
    /// GetResponse blocks until the server answers, which is why _Load runs this on a Task. Any
    /// exception or a missing response URI sets url to null.
    /// </summary>
    void _ToFullLengthURL(ref string url)
    {
        if (url == null)
            return;
        try
        {
            WebRequest request = WebRequest.Create(m_url);
            using (var response = request.GetResponse())
            {
                if (response == null || response.ResponseUri == null)
                {
                    url = null;
                    return;
                }
                url = response.ResponseUri.AbsoluteUri;
            }
        }
        catch
        {
            url = null;
        }
    }

    /// <summary>
    /// Strips characters before the first '{' and after the last '}', so "cb({\"a\":1});" becomes
    /// "{\"a\":1}". The guard returns null when either brace is missing or out of order, so both
    /// loops stop before the string empties.
    /// </summary>
    private string _ToValidJsonText(string jsonText)
    {
        if (jsonText == null)
            return null;
        if (jsonText.IndexOf("{") < 0 || jsonText.LastIndexOf("}") < jsonText.IndexOf("{"))
            return null;
        while (!jsonText.StartsWith("{"))
        {
            jsonText = jsonText.Substring(1);
        }
        while (!jsonText.EndsWith("}"))
        {
            jsonText = jsonText.Substring(0, jsonText.Length - 1);
        }
        return jsonText;
    }

    private IEnumerator _LoadDailyMotionThumbnail(string id)
    {
        WWW apiWrapper = new WWW(DAILYMOTION_THUMBNAIL_API_URL.Replace(VIDEO_ID_REPLACEMENT, id));
        // Yielding a WWW suspends the coroutine until the download completes.
        yield return apiWrapper;

        string jsonText = _ToValidJsonText(apiWrapper.text);
        if (jsonText == null)
        {
            Debug.Log("Could not load dailymotion thumbnail api with id " + id);
            yield break;
        }

        // JsonUtility fills only the fields whose names match the reply keys, here
        // thumbnail_720_url.
        var json = JsonUtility.FromJson<DailyMotionJSONResponse>(jsonText);
        yield return ImageUtils.LoadImage(json.thumbnail_720_url, _OnThumbnail);
    }

    private IEnumerator _LoadVimeoThumbnail(string id)
    {
        WWW apiWrapper = new WWW(VIMEO_API_URL.Replace(VIDEO_ID_REPLACEMENT, id));
        yield return apiWrapper;

        string jsonText = _ToValidJsonText(apiWrapper.text);
        if (jsonText == null)
        {
            Debug.Log("Could not load dailymotion thumbnail api with id " + id);
            yield break;
        }

        var json = JsonUtility.FromJson<VimeoJSONResponse>(jsonText);
        yield return ImageUtils.LoadImage(json.thumbnail_large, _OnThumbnail);
    }

    void _OnThumbnail(Texture2D texture)
    {
        if (texture == null)
        {
            Debug.LogError("Could not load thumbnail");
            return;
        }

        // White stops the image colour from tinting the loaded texture.
        m_btn.image.color = Color.white;
        ImageUtils.SetTextureToImage(texture, m_btn.image);
    }

    void _onClick()
    {
        // m_url is null when no link was set or resolution failed, so the click does nothing.
        if(m_url != null)
            Application.OpenURL(m_url);
    }

    void _OnError()
    {
        // Removing the sprite leaves a plain block in the default colour.
        m_btn.image.sprite = null;
        m_btn.image.color = m_defaultColor;
    }
}
