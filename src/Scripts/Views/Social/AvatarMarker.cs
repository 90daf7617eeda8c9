/*
 * Points an Image at a player avatar by building an AvatarHandler from a hash, an email, a default
 * image URL or a user-card response. Each Display method replaces the stored handler; when the
 * object is active it passes the extra null and true arguments, otherwise the short form is used,
 * and OnEnable later asks an unloaded handler to TryLoad. Clear drops any override and shows the
 * default avatar sprite.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AvatarMarker : MonoBehaviour
{
    private AvatarHandler m_ownAvatar;

    public bool IsLoaded => m_ownAvatar != null && m_ownAvatar.IsLoaded;

	void OnEnable()
	{
        if (m_ownAvatar != null && !m_ownAvatar.IsLoaded)
			m_ownAvatar.TryLoad();
	}

    public void Clear()
    {
        var img = GetComponent<Image>();
        if (img != null)
        {
            // A Unity Image draws overrideSprite in place of sprite, so it is cleared first for
            // the default to show.
            img.overrideSprite = null;
            img.sprite = AvatarHandler.DEFAULT_AVATAR;
        }
    }

    public void DisplayAvatarWithMail(string email)
	{
        UTF8Encoding encoding = new UTF8Encoding();
        // Lowercasing and stripping spaces make differently typed copies of one address give the
        // same hash.
        byte[] encodedBytes = encoding.GetBytes(email.ToLower().Replace(" ", string.Empty));

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashedBytes = md5.ComputeHash(encodedBytes);
        string hash = string.Empty;
        for (int i = 0; i < hashedBytes.Length; ++i )
        {
            // Each byte becomes two lowercase hex digits, so the 16-byte MD5 yields 32 characters;
            // for example 0x0A becomes 0a, not a.
            hash += Convert.ToString(hashedBytes[i], 16).PadLeft(2, '0');
        }

        if (gameObject.activeInHierarchy)
            m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), hash, "default", null, true);
        else
            m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), hash, "default");
    }

    public void DisplayAvatarWithDefaultUrl(string defaultImageUrl)
    {
        if (gameObject.activeInHierarchy)
            m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), null, "default", null, true, _defaultImageUrl: defaultImageUrl);
        else
            m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), null, _defaultImageUrl: defaultImageUrl);
    }

    public void DisplayAvatarWithHash(string hash, string pict = "default")
    {
        if (gameObject.activeInHierarchy)
            m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), hash, pict, null, true);
        else
            m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), hash, pict);
    }

    public void DisplayAvatarWithSocialInfo(SocialInfoPlayer data)
    {
        // A stored hash wins over the user name, which is hashed as an email; with neither, the
        // handler gets a null hash.
        if (!string.IsNullOrEmpty(data.gravatarHash))
        {
            DisplayAvatarWithHash(data.gravatarHash, data.avatarPict);
        }
        else if (!string.IsNullOrEmpty(data.userName))
        {
            DisplayAvatarWithMail(data.userName);
        }
        else
        {
            Debug.LogWarning("[AvatarMarker][DisplayAvatarWithSocialInfo] No Hash or mail given to build avatar".ColorTo("ffce00ff"));
            DisplayAvatarWithHash(null);
        }
    }

    void _GetInfoAvatar(ResponseGetUserCard response, string userId)
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so a late
        // response does nothing.
        if (this == null)
            return;

        if (response != null && !response.HasGSErrors && !response.HasRCError)
        {
            response.Id = userId;

            if (gameObject.activeInHierarchy)
                m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), response.gravatarHash, response.avatarPict, null, true);
            else
                m_ownAvatar = new AvatarHandler(this, GetComponent<Image>(), response.gravatarHash, response.avatarPict);
        }
        else
        {
            Debug.LogError("GetBoatPopupInfo : Error while retrieving profile information");
            DisplayAvatarWithHash(null);
        }
    }
}
