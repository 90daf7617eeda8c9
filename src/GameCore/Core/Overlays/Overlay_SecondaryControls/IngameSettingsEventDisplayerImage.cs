/*
 * Downloads an image from a URL and shows it in place of a loading indicator. OnImageURL resets
 * the display through Clear, stores the URL and starts the _LoadImage coroutine, which downloads
 * the texture, wraps it in a sprite and swaps the loading object for the image. Any failed step,
 * and disabling the component, calls Clear and returns to the loading state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class IngameSettingsEventDisplayerImage : MonoBehaviour
{
    [SerializeField]
    private GameObject m_eventImageLoadingCircleGameObject = null;

    [SerializeField]
    private Image m_eventImage = null;

    private String m_url;

    private void OnDisable()
    {
        Clear();
    }

    public void Clear()
    {
        // Stopping a coroutine by name affects only coroutines started with the same string, which
        // is why OnImageURL also starts _LoadImage by name.
        StopCoroutine("_LoadImage");
        m_eventImageLoadingCircleGameObject.SetActive(true);
        m_eventImage.sprite = null;
        m_eventImage.gameObject.SetActive(false);
        m_url = null;
    }

    public void OnImageURL(String url)
    {
        Clear();
        m_url = url;
        StartCoroutine("_LoadImage");
    }

    IEnumerator _LoadImage()
    {
        if (m_url == null || m_url.Length == 0)
        {
            Clear();
            yield break;
        }

        WWW www = new WWW(m_url);

        yield return www;

        Texture2D texture = www.texture;
        www.Dispose();

        if (texture == null)
        {
            Clear();
            yield break;
        }

        int textureWidth = texture.width;
        int textureHeight = texture.height;

        // An 8 by 8 texture is handled like a failed download: it is destroyed and the display is
        // reset.
        if (textureWidth == 8 && textureHeight == 8)
        {
            Destroy(texture);
            Clear();
            yield break;
        }

        texture.wrapMode = TextureWrapMode.Clamp;
        texture.Apply();
        yield return null;

        // Creates Sprite from texture
        m_eventImage.color = Color.white;
        m_eventImage.type = Image.Type.Simple;
        m_eventImage.preserveAspect = true;
        m_eventImage.sprite = Sprite.Create(texture, new Rect(0f, 0f, (float)textureWidth, (float)textureHeight), new Vector2(0.5f, 0.5f));
        yield return null;

        m_eventImageLoadingCircleGameObject.SetActive(false);
        m_eventImage.gameObject.SetActive(true);
    }
}
