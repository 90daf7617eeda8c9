/*
 * A skin tile shows a loading icon while its team icon downloads, then swaps in the image;
 * clicking the tile hands it to the BoatSkinManager for selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinTileSelector : MonoBehaviour
{
	public GameObject selector;
	[SerializeField]
	GameObject loadingIcon;
	[SerializeField]
	Image icon;

	ButtonScaleOnMouse button;

	[HideInInspector]
	public BoatSkin skin;

	public void Init(BoatSkin boatSkin, BoatSkinManager manager)
	{
		selector.SetActive(false);
		loadingIcon.SetActive(true);
		icon.gameObject.SetActive(false);

		skin = boatSkin;

		button = GetComponent<ButtonScaleOnMouse>();

		// Clearing first stops a reused tile from also selecting through an older manager.
		button.RemoveAllClickListeners();

		button.AddClickListener(() =>
		{
			manager.SelectSkin(this);
		});

		StartCoroutine(ImageUtils.LoadImage(boatSkin.TeamIcon, _OnImageLoaded, true, true));
	}

	void _OnImageLoaded(Texture2D texture)
	{
		icon.gameObject.SetActive(true);
		loadingIcon.SetActive(false);

		if (texture != null)
		{
			ImageUtils.SetTextureToImage(texture, icon, true, false);
		}
	}
}
