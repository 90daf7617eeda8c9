using System;

/// <summary>
/// Vimeo video api answer (the thumbnail read from it)
/// </summary>
[Serializable]
struct VimeoJSONResponse
{
    public string thumbnail_large;
}
