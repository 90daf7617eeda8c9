/*
 * Loads images from a URL into Texture2D objects and can put them on UI Images. Two caches sit in
 * front of the network: an in-memory dictionary keyed by a cache key, filled only when runtime
 * caching is asked for, and a copy of the downloaded bytes under persistentDataPath that is
 * dropped after 500 hours. The MonoBehaviour overload of LoadImage starts one of two coroutines on
 * the caller. The first is the raw LoadImage iterator. The other is LoadAndSetToImage, which wraps
 * the callback so a loaded texture goes through SetTextureToImage first. The remaining helpers
 * shrink textures to thumbnails, build sprites and sample colours from pixels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ImageUtils
{
    /// <summary>
    /// Maps a cache key (the URL unless a custom key is given) to a loaded texture; entries are
    /// only added, never removed here.
    /// </summary>
    private static Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>();

    // A thumbnail's larger side, in pixels
    private const int THUMBNAIL_MAX_SIZE = 128;

    /// <summary>
    /// The coroutine runs on caller. Without an Image, the raw loader reads memory and disk caches
    /// normally and keys by the URL.
    /// </summary>
    public static void LoadImage(MonoBehaviour caller, string url, Image targetImage = null, ImageLoaderOptions options = null)
    {
        if (options == null)
        {
            options = new ImageLoaderOptions();
        }

        if (targetImage == null)
        {
            caller.StartCoroutine(ImageUtils.LoadImage(url, options.callback, options.shouldUseMipmaps, options.shouldCallCallbackOnFailure, options.shouldCacheRuntime, false, null));
        }
        else
        {
            caller.StartCoroutine(
                ImageUtils.LoadAndSetToImage(
                    url, targetImage,
                    options.shouldCacheRuntime,
                    options.shouldUseMipmaps,
                    options.shouldCallCallbackOnFailure,
                    options.shouldPreserveAspect,
                    options.isOverrideSprite,
                    options.pixelsPerUnit,
                    options.setAsEnabled,
                    options.shouldDisableIfEmpty,
                    false,
                    null,
                    options.callback
                )
            );
        }
    }

    // storageDisabled: no copy of the file kept on disk. useThumbnail: the texture given back is reduced to a thumbnail
    // (its aspect kept when preserveAspect), unless setNativeSize keeps the texture's native size
    public static IEnumerator LoadImage(string url, Action<Texture2D> callback = null, bool shouldUseMipmaps = true, bool shouldCallCallbackOnFailure = false, bool shouldCacheRuntime = false, bool preventLoadFromCache = false, string customCacheKey = null, bool storageDisabled = false, bool useThumbnail = false, bool setNativeSize = false, bool preserveAspect = false)
    {
        Texture2D textureHandle = null;
        Texture2D cachedTexture = null;

        // If the key ends up null or empty, no loading happens at all: textureHandle stays null
        // and only the failure path below runs, one frame later.
        if (customCacheKey == null)
        {
            customCacheKey = url;
        }

        if (customCacheKey != null && customCacheKey.Length > 0)
        {
            // A memory hit skips both the disk file and the network; a key mapped to a null
            // texture is treated as a miss.
            if (!preventLoadFromCache && ImageUtils.TextureCache.ContainsKey(customCacheKey))
            {
                cachedTexture = ImageUtils.TextureCache[customCacheKey];
                if (cachedTexture != null)
                {
                    textureHandle = cachedTexture;
                }
            }

            if (textureHandle == null)
            {
                bool cacheFiles = false;

                bool fromCache = false;

                WWW www = null;

                string filePath = string.Empty;

                cacheFiles = !storageDisabled;

                if (cacheFiles)
                {
                    filePath = Application.persistentDataPath;
                    // The disk copy is a file in persistentDataPath named by
                    // HashCode.GetInt64HashCode of the cache key, so the same key always maps to
                    // the same file.
                    filePath = filePath + "/" + HashCode.GetInt64HashCode(customCacheKey).ToString();

                    if (System.IO.File.Exists(filePath))
                    {
                        DateTime date = System.IO.File.GetLastWriteTimeUtc(filePath);
                        DateTime now = DateTime.UtcNow;
                        double hoursAfter = now.Subtract(date).TotalHours;

                        // A copy older than 500 hours is deleted and downloaded again, and
                        // preventLoadFromCache also deletes it. The fresh download below then
                        // rewrites the file.
                        if (preventLoadFromCache || hoursAfter > 500)
                        {
                            System.IO.File.Delete(filePath);
                        }
                        else
                        {
                            string pathPrefix = "file:///";
                            WWW wwwLocalCache = new WWW(pathPrefix + filePath);
                            www = wwwLocalCache;
                            fromCache = true;
                        }
                    }
                }

                if (www == null)
                {
                    WWW wwwDownload = new WWW(url);
                    www = wwwDownload;
                }

                // Suspends the coroutine until the disk read or the download finishes.
                yield return www;

                if (www.error == null)
                {
                    if (url.Contains(".gif"))
                    {
                        throw new NotImplementedException("Gif are not supported for download yet");
                    }

                    // Only network results are written to disk, as the raw response bytes, so a
                    // disk hit is never rewritten and its write time keeps ageing.
                    if (cacheFiles && !fromCache)
                    {
                        System.IO.File.WriteAllBytes(filePath, www.bytes);
                    }

                    textureHandle = www.texture;
                    if (shouldUseMipmaps)
                    {
                        // The decoded texture is copied into a new texture with a mip chain and
                        // the original is destroyed; the Apply below uploads the pixels.
                        Texture2D mipmappedTexture = new Texture2D(textureHandle.width, textureHandle.height, textureHandle.format, true);
                        mipmappedTexture.SetPixels(textureHandle.GetPixels(0, 0, textureHandle.width, textureHandle.height));
                        UnityEngine.Object.Destroy(textureHandle);
                        textureHandle = mipmappedTexture;
                    }

                    textureHandle.wrapMode = TextureWrapMode.Clamp;
                    textureHandle.Apply();
                    cachedTexture = textureHandle;
                }
                else
                {
                    Debug.Log("WWW.error for " + url + " : " + www.error);
                }

                www.Dispose();
            }
        }

        // Waits one more frame, so even a memory hit reaches the callback no sooner than the frame
        // after the coroutine starts.
        yield return null;

        if (textureHandle != null)
        {
            // The full-size texture is stored before any thumbnail is made, so later hits can
            // still return the full size.
            if (shouldCacheRuntime && cachedTexture != null)
            {
                ImageUtils.TextureCache[customCacheKey] = cachedTexture;
            }

            if (useThumbnail && !setNativeSize)
            {
                textureHandle = ImageUtils.MakeThumbnail(textureHandle, preserveAspect);
            }

            if (callback != null)
            {
                callback(textureHandle);
            }
        }
        else if (shouldCallCallbackOnFailure && callback != null)
        {
            callback(textureHandle);
        }
    }

    public static IEnumerator LoadAndSetToImage(string url,
        Image image,
        bool shouldCacheRuntime = false,
        bool shouldUseMipmaps = true,
        bool shouldCallCallbackOnFailure = false,
        bool shouldPreserveAspect = true,
        bool isOverrideSprite = false,
        float pixelsPerUnit = 10f,
        bool setAsEnabled = true,
        bool shouldDisableIfEmpty = true,
        bool preventLoadFromCache = false,
        string customCacheKey = null,
        Action<Texture2D> callback = null)
    {
        // The caller's own failure flag is kept apart. The inner loader is told to call the
        // wrapper on failure whenever a callback exists, and the wrapper forwards null only if
        // this flag was set. A failed load never changes the Image.
        bool shouldCallOverrideCallbackOnFailure = shouldCallCallbackOnFailure;

        if (callback != null)
        {
            shouldCallCallbackOnFailure = true;
        }

        // Not an iterator itself: the wrapper is built at call time and the loader's enumerator is
        // returned for the caller to run. No disk-storage, thumbnail or native-size options are
        // passed on.
        return ImageUtils.LoadImage(
            url,
            delegate (Texture2D texture)
            {
                if (texture != null)
                {
                    ImageUtils.SetTextureToImage(texture, image, shouldPreserveAspect, isOverrideSprite, pixelsPerUnit, setAsEnabled, shouldDisableIfEmpty);

                    if (callback != null)
                    {
                        callback(texture);
                    }
                }
                else if (shouldCallOverrideCallbackOnFailure && callback != null)
                {
                    callback(texture);
                }
            },
            shouldUseMipmaps,
            shouldCallCallbackOnFailure,
            shouldCacheRuntime,
            preventLoadFromCache,
            customCacheKey);
    }

    // The texture reduced to a thumbnail (larger side THUMBNAIL_MAX_SIZE), its aspect kept or squared; a smaller texture is kept
    private static Texture2D MakeThumbnail(Texture2D texture, bool preserveAspect)
    {
        int width = texture.width;
        int height = texture.height;
        // A texture already within 128×128 is returned as is, not copied.
        if (width <= THUMBNAIL_MAX_SIZE && height <= THUMBNAIL_MAX_SIZE)
        {
            return texture;
        }

        int thumbWidth = THUMBNAIL_MAX_SIZE;
        int thumbHeight = THUMBNAIL_MAX_SIZE;
        // Without preserveAspect the result is always 128×128, stretching non-square sources. With
        // it, a 1024×512 texture gives scale 128/1024 = 0.125, so 128×64.
        if (preserveAspect)
        {
            float scale = (float)THUMBNAIL_MAX_SIZE / Mathf.Max(width, height);
            thumbWidth = Mathf.Max(1, Mathf.RoundToInt(width * scale));
            thumbHeight = Mathf.Max(1, Mathf.RoundToInt(height * scale));
        }

        Color[] pixels = new Color[thumbWidth * thumbHeight];
        for (int y = 0; y < thumbHeight; y++)
        {
            for (int x = 0; x < thumbWidth; x++)
            {
                // Nearest-pixel sampling with integer division, no filtering. For the 1024-wide
                // example, x = 127 reads source column 127*1024/128 = 1016.
                pixels[y * thumbWidth + x] = texture.GetPixel(x * width / thumbWidth, y * height / thumbHeight);
            }
        }

        // A new texture without mipmaps; the source texture is left alive.
        Texture2D thumbnail = new Texture2D(thumbWidth, thumbHeight, texture.format, false);
        thumbnail.SetPixels(pixels);
        thumbnail.wrapMode = TextureWrapMode.Clamp;
        thumbnail.Apply();
        return thumbnail;
    }

    public static bool SetTextureToSprite(ref Sprite sprite, Texture2D texture, float pixelsPerUnit = 10f)
    {
        // A null texture returns false and leaves sprite unchanged.
        if (texture == null)
        {
            return false;
        }

        int width = texture.width;
        int height = texture.height;

        // The sprite covers the whole texture with its pivot in the centre.
        sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
        return true;
    }

    public static bool SetTextureToImage(Texture2D texture, Image image, bool shouldPreserveAspect = true, bool isOverrideSprite = false, float pixelsPerUnit = 100f, bool setAsEnabled = true, bool shouldDisableIfEmpty = false, bool setNativeSize = false)
    {
        if (image == null)
        {
            return false;
        }

        // With no texture, only override mode does anything: it clears the override sprite so the
        // Image falls back to its normal sprite. Disabling wins over setAsEnabled.
        if (texture == null)
        {
            if (isOverrideSprite)
            {
                image.overrideSprite = null;

                if (shouldDisableIfEmpty)
                {
                    image.enabled = false;
                }
                else if (setAsEnabled)
                {
                    image.enabled = true;
                }
                return true;
            }
            return false;
        }

        int width = texture.width;
        int height = texture.height;

        // Each call creates a new Sprite; setAsEnabled can only switch the Image on, never off.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
        image.preserveAspect = shouldPreserveAspect;
        if (isOverrideSprite)
        {
            image.overrideSprite = sprite;
        }
        else
        {
            image.sprite = sprite;
        }

        if (setNativeSize)
        {
            image.SetNativeSize();
        }

        if (setAsEnabled)
        {
            image.enabled = true;
        }
        return true;
    }

    // Same, and may size the image's width to the texture's aspect ratio (its height kept)
    public static bool SetTextureToImage(Texture2D texture, Image image, bool shouldPreserveAspect, bool isOverrideSprite, bool fitAspectRatio)
    {
        // Runs with the base method's defaults: pixelsPerUnit 100, enabling the Image, no native
        // size.
        if (!SetTextureToImage(texture, image, shouldPreserveAspect, isOverrideSprite))
        {
            return false;
        }

        // The width is taken from the current height. An Image 200 high showing a 400×100 texture
        // becomes 200*400/100 = 800 wide. A null texture in override mode returns true without
        // resizing.
        if (fitAspectRatio && texture != null && texture.height > 0)
        {
            RectTransform rectTransform = image.rectTransform;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.height * texture.width / texture.height);
        }
        return true;
    }

    public static Color GetColorFromFirstPixel(Texture2D tex, bool eraseColor = false)
    {
        if (tex != null && tex.height > 0)
        {
            // GetPixel counts rows from the bottom, so these read the top row: the top-left pixel
            // and the pixel two columns to its right.
            Color color = tex.GetPixel(0, tex.height - 1);
            Color colorOfContent = tex.GetPixel(2, tex.height - 1);

            // Overwrites the 2×2 top-left block with the neighbouring colour and uploads the
            // change.
            if (eraseColor)
            {
                tex.SetPixel(0, tex.height - 1, colorOfContent);
                tex.SetPixel(1, tex.height - 1, colorOfContent);

                tex.SetPixel(0, tex.height - 2, colorOfContent);
                tex.SetPixel(1, tex.height - 2, colorOfContent);
                tex.Apply();
            }

            // Alpha is forced to 1 whatever the pixel held; a null or zero-height texture gives
            // black.
            color.a = 1f;
            return color;
        }

        return Color.black;
    }

    public static Color GetAverageColor(Texture2D tex)
    {
        int penalty = 0;

        float rAccumulate = 0f;

        float gAccumulate = 0f;

        float bAccumulate = 0f;

        tex.GetPixel(150, 150);
        int w = 0;

        // Samples every second column and every second row, about a quarter of the pixels.
        while (w < tex.width)
        {
            for (int h = 0; h < tex.height; h += 2)
            {
                Color pixel = tex.GetPixel(w, h);
                // Any pixel with a channel at 0.95 or more is left out of the average.
                if (pixel.r < 0.95f && pixel.g < 0.95f && pixel.b < 0.95f)
                {
                    rAccumulate += pixel.r;
                    gAccumulate += pixel.g;
                    bAccumulate += pixel.b;
                    penalty++;
                }

            }
            w += 2;
        }
        // If no pixel qualified, all sums are 0 and the division by 1 gives opaque black.
        penalty = Mathf.Max(penalty, 1);
        Color c = new Color((rAccumulate) / (float)penalty, (gAccumulate) / (float)penalty, (bAccumulate) / (float)penalty);
        return c;
    }
}
