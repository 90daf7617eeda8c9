/*
 * Retextures every renderer material under a model root. The texture comes either from a URL
 * loaded through ImageUtils or from a serialized fallback texture, and can optionally swap the
 * materials to a stealth shader. Awake gathers the materials and looks up the shader, so
 * ApplyTexture must run after Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TextureContainer : MonoBehaviour
{    

    [SerializeField]
    private Texture2D hdTexture;

    [SerializeField]
    private Transform modelRoot;

    [SerializeField]
    private List<Material> materials;

    [SerializeField]
    private string textureUrl;

    const string SLOT_NAME = "_MainTex";

    [SerializeField]
    private bool forceMipmap = true;

    bool stealth;
    Shader m_stealthShader;

    void Awake()
    {
        var renderers = modelRoot.GetComponentsInChildren<Renderer>();
        materials = new List<Material>();
        int i = -1;
        while (++i < renderers.Length)
        {
            // Reading Renderer.material gives each renderer its own material instance, so the
            // texture changes here do not alter shared material assets.
            var material = renderers[i].material;
            materials.Add(material);
        }
        m_stealthShader = Shader.Find("Custom/Boat/Stealth");
    }

    public void ApplyTexture(string newUrl = null, bool _stealth = false, Action callback = null)
    {
        stealth = _stealth;
        // With no materials, the method returns before the callback, so callers waiting on it are
        // never notified.
        if (materials.Count == 0)
            return;

        if (newUrl != null)
            textureUrl = newUrl;

        // URLs of six characters or fewer count as absent and fall back to hdTexture. For a longer
        // URL, the callback fires only after the asynchronous load has applied the texture.
        if (textureUrl != null && textureUrl.Length > 6)
        {
            StartCoroutine(ImageUtils.LoadImage(textureUrl, (texture) =>
            {
                OnTextureLoaded(texture);
                if (callback != null)
                    callback();
            }, true, true, forceMipmap));
            return;
        }
        else if (hdTexture != null && modelRoot != null)
        {
            foreach (var material in materials)
            {
                // The shader is switched only when the stealth flag is set; a false flag leaves
                // whatever shader the material already has.
                if (stealth)
                    material.shader = m_stealthShader;
                material.SetTexture(SLOT_NAME, hdTexture);
            }
        }
        if (callback != null)
            callback();
    }

    void OnTextureLoaded(Texture2D texture)
    {
        foreach (var material in materials)
        {
            if (stealth)
                material.shader = m_stealthShader;
            material.SetTexture(SLOT_NAME, texture);
        }
    }

    IEnumerator LoadTexture(string textureUrl)
    {
        if (textureUrl == null || textureUrl.Length == 0)
            yield break;

        Debug.LogWarning("textureUrl: " + textureUrl);
        WWW www = null;
        yield return www = new WWW(textureUrl);
        var texture = www.texture;

        if (texture == null)
            yield break;

        // If HD forced, generate mipmap
        if (forceMipmap)
        {
            // Copies the pixels of the top mip level into a texture created with a mip chain. The
            // Apply call below then uploads it and generates the lower levels.
            var copy = new Texture2D(texture.width, texture.height, texture.format, true);
            copy.SetPixels(texture.GetPixels(0, 0, texture.width, texture.height));
            texture = copy;
        }

        texture.wrapMode = TextureWrapMode.Repeat;
        texture.Apply();
        foreach (var material in materials)
        {
            if (stealth)
                material.shader = m_stealthShader;
            material.SetTexture(SLOT_NAME, texture);
        }
    }
}
