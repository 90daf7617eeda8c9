/*
 * Offers the full pack for purchase during a race, at race entry or in the viewer, and handles the
 * result. _Setup works out which of those game states is current. It then fills the promo and hint
 * texts and may start an early-bird countdown. Next it requests packs from the backend and waits
 * for _OnGetPacksResponse to fill m_packsData, then waits for the credits shop manager to finish
 * its setup before binding the buy button and the prices. Every failed step closes the popup. A
 * click runs BuyFullPack, and the credits shop manager reports back through _OnPurchaseDone, which
 * logs the outcome and opens the error or confirmation popup.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class OverlayPopupBuyFullpack : OverlayPopupBase
{
    [SerializeField]
    private OverlayPopupBase m_fullpackPurchaseConfirm;
    [SerializeField]
    private OverlayPopupBase m_fullpackPurchaseError;
    [SerializeField]
    private GameObject m_blocker;

    // bindings
    [SerializeField]
    private ButtonScaleOnMouse buyButton;
    [SerializeField]
    private Text earlyBirdCounterText;
    [SerializeField]
    private GameObject earlyBirdGameObject;
    [SerializeField]
    private TimeCounter earlyBirdTimer;
    [SerializeField]
    private Text realPrice;
    [SerializeField]
    private Text oldPrice;
    [SerializeField]
    private Text percentPrice;
    [SerializeField]
    private Text boatPromoLabel;
    [SerializeField]
    private Text skinPromoLabel;
    [SerializeField]
    private Text cardsPromoLabel;
    [SerializeField]
    private Text bottomHint;

    /// <summary>
    /// Reset to null before each packs request; _Setup polls this field each frame until
    /// _OnGetPacksResponse stores a non-null value.
    /// </summary>
    private Services.GameSparks.ResponseGetPacks m_packsData;
    /// <summary>
    /// Assigned only after a valid packs response; BuyFullPack reads pack.ProductID and depends on
    /// the click listener being added only when pack is non-null.
    /// </summary>
    private Pack pack;
    /// <summary>
    /// Defaults to true in _Setup; a caller passing bool data overrides it, and non-bool data makes
    /// the cast throw InvalidCastException.
    /// </summary>
    private bool openConfirmPopup;

    /// <summary>
    /// Cleared in _Setup and when a purchase starts; only a non-cancelled, non-error result in
    /// _OnPurchaseDone sets it to true.
    /// </summary>
    [HideInInspector]
    public bool isPurchaseConfirmed = false;

    //******************************************************************************

    public override void Show(Action callback = null, object data = null)
    {
        // Blocker clicks are turned off before the base show and turned back on in Hide, and also
        // once the packs response arrives in _Setup.
        if ( Singleton<LobbyPopupManager>.Instance != null )
        {
            Singleton<LobbyPopupManager>.Instance.IsBlockerClickEnabled = false;
        }

        base.Show(callback, data);
    }

    //******************************************************************************

    public override void Hide(bool shouldForce)
    {
        if ( Singleton<LobbyPopupManager>.Instance != null )
        {
            Singleton<LobbyPopupManager>.Instance.IsBlockerClickEnabled = true;
        }

        base.Hide(shouldForce);
    }

    //******************************************************************************

    protected override IEnumerator _Setup(object data = null)
    {
        yield return base._Setup(data);

        openConfirmPopup = true;

        if (data != null)
        {
            // A missing data argument keeps the default of opening the confirmation popup after a
            // purchase.
            openConfirmPopup = (bool)data;
        }

        isPurchaseConfirmed = false;

        StateInGame sig = Game.Instance.FSM.CurrState as StateInGame;
        StateEnterRace ser = Game.Instance.FSM.CurrState as StateEnterRace;
        StateInViewer siv = Game.Instance.FSM.CurrState as StateInViewer;

        // Fresh defaults keep the field reads below from dereferencing null when no matching state
        // supplies values.
        RaceLegInfos raceLegInfos = new RaceLegInfos();
        EnterRaceData enterRaceData = new EnterRaceData();

        // The first matching state wins; its race infos and enter-race data drive the texts and
        // the packs request.
        if ( sig != null )
        {
            raceLegInfos = sig.RaceInfos;
            enterRaceData = sig.EnterRaceData;
        }
        else if ( ser != null )
        {
            raceLegInfos = ser.RaceInfos;
            enterRaceData = ser.EnterRaceData;
        }
        else if ( siv != null )
        {
            raceLegInfos = siv.RaceInfos;
            enterRaceData = siv.EnterRaceData;
        }
         // Only these three states show the offer; any other state goes straight to Close.
         if (sig != null || ser != null || siv != null)
        {
            boatPromoLabel.text = Game.Instance.Localizator.GetLoc("vro.app.store.earlyBirdDesc1");
            skinPromoLabel.text = Game.Instance.Localizator.GetLoc("vro.app.store.earlyBirdDesc2");
            cardsPromoLabel.text = Game.Instance.Localizator.GetLoc("vro.app.store.earlyBirdDesc3");

            // Record races hide the early-bird block and use the record hint, skipping the timer
            // and leg checks.
            if ( raceLegInfos != null && raceLegInfos.raceType == RaceType.record )
            {
                earlyBirdGameObject.SetActive( false );
                bottomHint.text = Game.Instance.Localizator.GetLoc("vro.app.store.FullpackRecord");
            }
            else
            {
                // The viewer never shows the countdown; every link from CurrentBoatState down to
                // earlyBirdTimer must be non-null.
                if ( siv == null && enterRaceData.CurrentBoatState != null && enterRaceData.CurrentBoatState.boatState != null && enterRaceData.CurrentBoatState.boatState.earlyBirdTimer != null )
                {
                    earlyBirdGameObject.SetActive( true );

                    Timer timer = enterRaceData.CurrentBoatState.boatState.earlyBirdTimer;
                    // Each tick writes the remaining seconds as a localized duration into the
                    // counter text.
                    earlyBirdTimer.OnCounterUpdate += delegate(long seconds)
                    {
                        string countdownText = VRStringUtils.FormatDuration( seconds, Game.Instance.Localizator, 0, false );
                        earlyBirdCounterText.text = countdownText;
                    };

                    // Deactivates the whole popup object when the countdown ends, not just the
                    // early-bird block.
                    earlyBirdTimer.OnCounterEnd += delegate()
                    {
                        gameObject.SetActive( false );
                    };

                    earlyBirdTimer.Go( timer );
                }
                else
                {
                    earlyBirdGameObject.SetActive(false);
                }
        
                if ( enterRaceData.CurrentBoatState != null && enterRaceData.CurrentBoatState.boatState != null && enterRaceData.CurrentBoatState.boatState.isMultiLeg)
                {
                    bottomHint.text = Game.Instance.Localizator.GetLoc("vro.app.store.FullpackLeg");
                }
                else
                {
                    bottomHint.text = Game.Instance.Localizator.GetLoc("vro.app.store.FullpackRace");
                }
            }

            // Its Id and LegNum are what the packs request is scoped to.
            OverlayPopupCreditsShop.RaceData raceData = new OverlayPopupCreditsShop.RaceData(enterRaceData.RaceId, enterRaceData.LegNum, true);
            m_packsData = null;
            GameSparksManager gsManager = Game.Instance.GameSparksManager;
            gsManager.GetPacks(_OnGetPacksResponse, raceData.Id, raceData.LegNum);
            // _OnGetPacksResponse replaces a null response with an invalid one, so this wait ends
            // whenever the callback fires.
            yield return new WaitUntil(() => { return m_packsData != null; });
            
            if ( Singleton<LobbyPopupManager>.Instance != null )
            {
                Singleton<LobbyPopupManager>.Instance.IsBlockerClickEnabled = true;
            }

            // The offer needs a valid response that also carries a full pack; otherwise the code
            // falls through to Close.
            if (m_packsData.IsValid && m_packsData.fullPack != null)
            {
                CreditsShopManager csm = Singleton<CreditsShopManager>.Instance;
                csm.Setup(m_packsData.Packs, raceData, null);
                // The manager is seeded with the returned packs, and its IsValid is only read
                // after IsInit turns true.
                yield return new WaitUntil(() => csm.IsInit);
                
                if (csm.IsValid)
                {
                    pack = m_packsData.fullPack;

                    buyButton.RemoveAllClickListeners();
                    if (pack != null)
                    {
                        buyButton.AddClickListener(() =>
                        {
                            BuyFullPack();
                        });

                        // The price comes from the store's localized product metadata; a pack
                        // discount of 30 shows as "-30%".
                        Product product = Purchaser.StoreController.products.WithID(pack.ProductID);
                        realPrice.text = product.metadata.localizedPriceString;
                        percentPrice.text = "-" + pack.discount + "%";
             
                        // Leaving here keeps the popup open; every other path through this branch
                        // reaches Close.
                        yield break;
                    }
                }
            }
            Close();
        }
        else
        {

            Close();
        }
    }

    //******************************************************************************

    private void _OnGetPacksResponse(Services.GameSparks.ResponseGetPacks response)
    {
        // Substituting an invalid response lets the waiting coroutine resume and then close the
        // popup.
        if ( response == null )
        {
            response = new Services.GameSparks.ResponseGetPacks();
            response.IsValid = false;
        }

        m_packsData = response;
    }

    //******************************************************************************

    private void BuyFullPack()
    {
        // Without network the click does nothing and the popup stays open.
        if ( !Singleton<DisconnectedScreen>.Instance.CheckNetwork() )
        {
            return;
        }

        CreditsShopManager csm = Singleton<CreditsShopManager>.Instance;
        string pid = pack.ProductID;
        Debug.Log("Wanna buy product with id : " + pid);

        // Unregistered players are sent into the registering flow with this product, and this
        // popup closes without buying.
        if (GameSparksManager.IsPlayerRegistered == false)
        {
            OverlayPopupRecommendedRegistering.EngageProcess(pack.ProductID, PurchaseProductType.Fullpack);
            Close();
        }
        else
        {
            // The blocker stays up until _OnPurchaseDone hides it, whatever the result.
            if(m_blocker != null)
                m_blocker.SetActive(true);

            csm.TryBuyProduct(pid, PurchaseProductType.Fullpack, _OnPurchaseDone);
            isPurchaseConfirmed = false;
        }
    }

    //******************************************************************************

    private void _OnPurchaseDone(PurchaseProcessResult result, string errorMsg,
                                 PurchaseProductType purchaseProductType, int numCreditsAdded = 0)
    {
        if (m_blocker != null)
            m_blocker.SetActive(false);

        // A cancelled purchase only removes the blocker; the popup stays open and nothing is
        // logged.
        if (result == PurchaseProcessResult.Cancel)
        {
            return;
        }

        // Relies on enum ordering: every result value ordered at or after ServerValidationFailed
        // counts as an error.
        bool showPurchaseError = (result >= PurchaseProcessResult.ServerValidationFailed);

        StringBuilder sb = new StringBuilder("[OverlayPopupCreditShopManager] Purchase " )
                            .Append(result == PurchaseProcessResult.Success ? "succeeded".ColorTo("08ea00ff"): "failed".ColorTo("ee0000ff"));
        // Error results log only the message; the product-type suffixes are only appended for
        // non-error results.
        if (showPurchaseError)
        {
            if (errorMsg != null && errorMsg.Length > 0)
            {
                sb.AppendFormat(", error message : {0}", errorMsg.ColorTo("ff4000ff"));
            }
        }
        else if ( purchaseProductType == PurchaseProductType.Fullpack )
        {
            sb.Append(" (full pack)");
        }
        else if ( purchaseProductType == PurchaseProductType.Subscription )
        {
            sb.Append(" (subscription)");
        }
        else if ( purchaseProductType == PurchaseProductType.SubscriptionUpgrade )
        {
            sb.Append(" (subscription upgrade)");
        }
        else
        {
            // Any other product type logs the number of credits the purchase added.
            sb.AppendFormat(", num credits added : {0}", numCreditsAdded);
        }

        Debug.Log(sb.ToString());

        if ( Singleton<LobbyPopupManager>.Instance != null )
        {
            // The lobby manager closes this popup first, before any follow-up popup is opened.
            Singleton<LobbyPopupManager>.Instance.ClosePopup<OverlayPopupBuyFullpack>("PopupBuyFullpack");
        }

        if (showPurchaseError)
        {
            // A store failure ends here, with no error popup shown.
            if (result == PurchaseProcessResult.StoreFailure) {
                return;
            }

            m_fullpackPurchaseError.Open();
        }
        else
        {
            // Success marks the purchase confirmed and shows the confirmation popup only if _Setup
            // allowed it, then closes.
            isPurchaseConfirmed = true;

            if (openConfirmPopup)
            {
                m_fullpackPurchaseConfirm.Open();
            }

            Close();
        }
    }
}
