/*
 * Settings for an image load: the callback that receives the Texture2D, and flags for runtime
 * caching, failure callbacks, sprite display, mipmaps and disabling when empty, with their
 * defaults.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class ImageLoaderOptions
{
    public Action<Texture2D> callback;
    
    public bool  shouldCacheRuntime;
    
    public bool  shouldCallCallbackOnFailure;
    public bool  isOverrideSprite;
    public bool  shouldUseMipmaps          = true;
    public bool  shouldPreserveAspect      = true;
    public float pixelsPerUnit             = 10f;
    public bool  setAsEnabled              = true;
    public bool  shouldDisableIfEmpty      = true;
}
