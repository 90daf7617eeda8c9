/*
 * Fills in and shows a purchase popup for a boat option described by an OptionBuyStruct: Show
 * casts its data argument and calls Init before the base popup animation runs. Init writes the
 * localized title, description, price and icon. For a sail recommendation it replaces those texts
 * with the speed gain of the best sail over the current one. It then rewires the confirm button to
 * buy when the player can afford the option, to open credits when they cannot, and to stay
 * disabled when the option is already owned.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Types;

public class OptionBuyer : OverlayPopupBase
{
	[SerializeField]
	private Text optionTitle;
	[SerializeField]
	private Text optionDesc;
	[SerializeField]
	private Image optionImage;
	[SerializeField]
	private Text optionSubDesc;
	[SerializeField]
	private Text optionPrice;
	[SerializeField]
	private ButtonScaleOnMouse confirmButton;

	[SerializeField]
	private Sprite foilSprite;
	[SerializeField]
	private Sprite winchSprite;
	[SerializeField]
	private Sprite radioSprite;
	[SerializeField]
	private Sprite hullSprite;
	[SerializeField]
	private Sprite reachSprite;
	[SerializeField]
	private Sprite lightSprite;
	[SerializeField]
	private Sprite heavySprite;

	public override void Show(Action callback = null, object data = null)
	{
		// data must hold an OptionBuyStruct, otherwise the cast throws before anything is shown.
		OptionBuyStruct buyStruct = (OptionBuyStruct) data;

		Init(buyStruct);
		// Animation, show popup
		base.Show(callback, data);
	}

	/// <summary>
	/// Wraps text in a rich-text color tag, e.g. pure red and "Foil" give
	/// "&lt;color=#FF0000&gt;Foil&lt;/color&gt;".
	/// </summary>
	private string _UtilColorTextRichText(Color _value, string _text)
	{
		_text = "<color=" + ("#" + ColorUtility.ToHtmlStringRGB(_value)) + ">" + _text + "</color>";
		return _text;
	}

	public void Init(OptionBuyStruct data)
	{
		Game game = Game.Instance;
		// Without a Localizator, the texts fall back to the option type name.
		Localizator loc = game != null ? game.Localizator : null;

		if (optionTitle != null)
		{
			optionTitle.text = loc != null ? loc.GetLoc("vro.app.store." + data.ot.ToString() + "_title", data.ot.ToString()) : data.ot.ToString();
		}
		if (optionDesc != null)
		{
			// (data.isOwned ? "2" : "1") allows when the desc 2 should be shown but the message will overflow the background, othewise, the desc 2 isn't shown
			optionDesc.text = loc != null ? loc.GetLoc(string.Format("vro.app.store.{0}_desc{1}", data.ot.ToString(), (data.isOwned ? "2" : "1")), string.Empty) : data.ot.ToString();
		}
		if (optionSubDesc != null)
		{
			optionSubDesc.text = loc != null ? loc.GetLoc("vro.app.store." + data.ot.ToString() + "_desc2", data.ot.ToString()) : data.ot.ToString();
		}

		// The recommendation overwrites the three texts set above, so it must run after them.
		if (data.isSailRecommendedOffer && optionSubDesc != null && loc != null)
		{
			SailControlManager sailManager = Singleton<SailControlManager>.Instance;
			// The best sail is compared with the player's current non-auto sail at the same wind
			// speed and true wind angle.
			Constants.SailsId savedSail = sailManager.GetBestSail(false, 0f, float.NaN, float.NaN, float.NaN);
			PlayersManager plrsMgr = game != null ? game.PlayersManager : null;
			PlayerMe me = plrsMgr != null ? plrsMgr.Me : null;
			VPPDataManager vmg = game != null ? game.VPPDataManager : null;
			float wspeed = me.WindSpeedKmh;
			float wangle = me.Twa;
			PlayerPreferences prefs = game.Preferences;
			bool isMetric = prefs != null ? prefs.IsUsingMetric : false;

			// loc is never null inside this branch, so only the localized labels are used.
			string units = loc == null ? isMetric ? "Km/h" : "Kts" : isMetric ? loc.GetLoc("vro.app.general.Kmh", "Km/h") : loc.GetLoc("vro.app.general.Nds", "Kts");
			float vs1 = vmg.GetVPPSpeedKnots((int) me.SailIdNoAuto, wspeed, wangle, false);
			float vs2 = vmg.GetVPPSpeedKnots((int) savedSail, wspeed, wangle, false);

			optionTitle.text = loc != null ? loc.GetLoc("vro.app.options.RecommendHeader", "Recommended") : "Recommended";
			optionDesc.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.RecommendMain", "Your current sail is less performant than {0}"), 
				_UtilColorTextRichText(optionTitle.color, Game.Instance.Localizator.GetLoc("vro.app.general.SailName" + savedSail.ToString(), savedSail.ToString())));
			// The gain is the absolute difference in knots, converted to km/h for metric users:
			// 12.5 and 10 knots give 2.5, or 4.63 km/h.
			optionSubDesc.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.RecommendDesc", "{0}{1} speed gain with the sail {2}"), 
				_UtilColorTextRichText(optionTitle.color, "+" + VRStringUtils.FloatToString(isMetric ? Mathf.Abs(vs2 - vs1) * 1.852f : Mathf.Abs(vs2 - vs1), 1, 1, false, false)),
				_UtilColorTextRichText(optionTitle.color, units),
				_UtilColorTextRichText(optionTitle.color, Game.Instance.Localizator.GetLoc("vro.app.general.SailName" + savedSail.ToString(), savedSail.ToString())));
			optionSubDesc.gameObject.SetActive(true);
			// The image's bottom offset is 150 when the sub description is visible and 100 when it
			// is hidden.
			optionImage.rectTransform.offsetMin = new Vector2(0f, 150f);
		}
		else
		{
			optionSubDesc.gameObject.SetActive(false);
			optionImage.rectTransform.offsetMin = new Vector2(0f, 100f);
		}

		// Option types not listed here keep whatever sprite was set before.
		if (optionImage != null)
		{
			if (data.ot == BoatOptionType.foil)
			{
				optionImage.sprite = foilSprite;
			}
			else if (data.ot == BoatOptionType.heavy)
			{
				optionImage.sprite = heavySprite;
			}
			else if (data.ot == BoatOptionType.hull)
			{
				optionImage.sprite = hullSprite;
			}
			else if (data.ot == BoatOptionType.light)
			{
				optionImage.sprite = lightSprite;
			}
			else if (data.ot == BoatOptionType.radio)
			{
				optionImage.sprite = radioSprite;
			}
			else if (data.ot == BoatOptionType.reach)
			{
				optionImage.sprite = reachSprite;
			}
			else if (data.ot == BoatOptionType.winch)
			{
				optionImage.sprite = winchSprite;
			}
		}
			
		if (optionPrice != null)
		{
			optionPrice.text = VRStringUtils.FormatInt(data.price);

			// An owned option shows the sufficient-price color even when the player lacks the
			// funds.
			optionPrice.color = (data.hasFunds || data.isOwned) ? Constants.sufficientPrice : Constants.unsufficientPrice;
		}

		if (confirmButton != null)
		{
			Text btnText = confirmButton.GetComponentInChildren<Text>();

			if (btnText != null)
			{
				btnText.text = loc != null ? loc.GetLoc(string.Format("vro.app.store.{0}", (data.isOwned ? "btnAlreadyBought" : "btnBuy")), string.Empty) : string.Empty;
			}

			// Init runs on every Show, so old listeners are cleared to stop one click from also
			// firing earlier callbacks.
			confirmButton.RemoveAllClickListeners();

			// Si l'option n'est pas encore possédée mais que le joueur possède les fonds pour, il peut l'acheter
			if (!data.isOwned && data.hasFunds)
			{
				confirmButton.IsEnabled = true;
				// The confirm callback runs before the popup closes.
				confirmButton.AddClickListener(() => {
					if (data.confirmCallback != null)
					{
						data.confirmCallback();
					}

					Close();
				});
			}
			// Sinon, s'il ne possède pas l'option et n'a pas les fonds pour, un lien vers le shop est proposé
			else if (!data.isOwned && !data.hasFunds)
			{
				confirmButton.IsEnabled = true;
				confirmButton.AddClickListener(() => {
					if (data.creditCallback != null)
					{
						data.creditCallback(false);
					}

					Close();
				});
			}
			else
			{
				// An owned option gets a disabled button with no listener.
				confirmButton.IsEnabled = false;
			}
		}
	}
}
