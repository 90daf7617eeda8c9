/*
 * Offers a registration pack choice. Predefined card displayers are filled from the server
 * response, alongside one random-pack displayer and two buttons that report the pick through
 * OnRegPackPicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

public class OverlayPopupRegPack : OverlayPopupBase
{
  [SerializeField]
  [Header("Predefined cards")]
  CardDisplayer[] regPackDisplayers;
  [SerializeField]
  ButtonScaleOnMouse classicPackButton;

  [SerializeField]
  [Header("Random")]
  CardDisplayer randomPackDisplayer;
  [SerializeField]
  ButtonScaleOnMouse randomPackButton;

  // Card packs
  ResponseGetRegPacks regPacks;

  // CALLBACKS
	public Action<int> OnRegPackPicked;

  // GUI EVENTS

  private void Awake()
  {
    if(classicPackButton != null)
    {
      classicPackButton.AddClickListener(OnPackButtonClicked);
    }
    if(randomPackButton != null)
    {
      randomPackButton.AddClickListener(OnPackButtonClicked);
    }
  }

  private void OnEnable()
  {
    classicPackButton.IsEnabled = true;
    randomPackButton.IsEnabled = true;
  }

  private void OnPackButtonClicked(ButtonScaleOnMouse button)
  {
	// The random button reports 1 and the classic button reports 0. Both buttons are then
	// disabled, so only one pick is sent until OnEnable turns them back on.
	int packType = button == randomPackButton ? 1 : 0;
	if (OnRegPackPicked != null)
	  OnRegPackPicked(packType);

    classicPackButton.IsEnabled = false;
    randomPackButton.IsEnabled = false;
  }

  protected override IEnumerator _Setup(object data = null)
  {
    yield return base._Setup(data);

    // Get card packs
    regPacks = data as ResponseGetRegPacks;

    if(randomPackDisplayer != null)
    {
      randomPackDisplayer.Initialize(BoatCardType.NONE, regPacks.nbRandom);
    }

    // Displayer i shows the i-th card type in the dictionary's key order. Displayers beyond the
    // number of types are hidden.
    var typeList = regPacks.packCards.cards.Keys.ToList();
    for (int i = 0; i < regPackDisplayers.Length; ++i)
    {
      if(i < regPacks.packCards.cards.Count)
      {
        regPackDisplayers[i].Initialize(regPacks.packCards, typeList[i]);
        regPackDisplayers[i].gameObject.SetActive(true);
      }
      else
      {
        regPackDisplayers[i].gameObject.SetActive(false);
      }
    }
  }

}
