/*
 * Shows a popup for buying and using a stealth card, switching between an "available" layout and a
 * countdown layout driven by the timers on StealthControlManager. The card manager is cached in
 * Awake, which Unity runs before OnEnable, so the first UpdateDisplay call can use it. The layout
 * is refreshed when the popup is enabled, whenever the credits shop reports changed player cards,
 * after a successful purchase, and when both timers run out. Update only rewrites the countdown
 * labels each frame.
 */
using Services;
using UnityEngine;
using UnityEngine.UI;

public class StealthPopupControlManager : MonoBehaviour
{
    [SerializeField] private OverlayPopupBase popup;
    [SerializeField] private GameObject useStealthSimpleRoot;
    [SerializeField] private GameObject m_add24hoursRoot;
    [SerializeField] private GameObject alreadyHaveStealthRoot;
    [SerializeField] private CanvasGroup m_buyStealthPanel;
    [SerializeField] private Text cardCostText;
    [SerializeField] private Text cardPossessedText;
    [SerializeField] private GameObject redCirclePicto;
    [SerializeField] private Text timeOutDesc;
    [SerializeField] private Text timeOutText;
    [SerializeField] private StealthControlManager stealthControlManager;
    [SerializeField] private UIAnimFall m_animStealthIncrement;

    private CardsManager cardsManager;

    private void Awake()
    {
        cardsManager = CardsManager.Instance;

    }

    private void OnEnable()
    {
        UpdateDisplay();
        // The display is refreshed before subscribing so the panel is right even if no event ever
        // fires. OnDisable removes this handler.
        OverlayPopupCreditsShop.Instance.OnPlayerCardsUpdated += UpdateDisplay;
    }

    private void OnDisable()
    {
        // Unsubscribing is skipped when the shop instance is null, so it is never dereferenced
        // here.
        if (OverlayPopupCreditsShop.Instance != null)
        {
            OverlayPopupCreditsShop.Instance.OnPlayerCardsUpdated -= UpdateDisplay;
        }
    }

    private void UpdateDisplay()
    {
        cardsManager.FormatCardCostText(cardCostText, cardPossessedText, redCirclePicto, BoatCardType.SM, 0);

        // The active and cooldown branches set identical visibility; only the label text written
        // in Update tells them apart. The 24-hours root is hidden in every branch.
        if (stealthControlManager.GetStealthLeft > 0)
        {
            // Already have stealth active
            useStealthSimpleRoot.SetActive(false);
            alreadyHaveStealthRoot.SetActive(true);
            m_add24hoursRoot.gameObject.SetActive(false);
            m_buyStealthPanel.gameObject.SetActive(false);
        }
        else if (stealthControlManager.GetStealthDelayLeft > 0)
        {
            // Stealth card have been used, and we're in delay period
            useStealthSimpleRoot.SetActive(false);
            alreadyHaveStealthRoot.SetActive(true);
            m_add24hoursRoot.gameObject.SetActive(false);
            m_buyStealthPanel.gameObject.SetActive(false);
        }
        else
        {
            // Available
            useStealthSimpleRoot.SetActive(true);
            alreadyHaveStealthRoot.SetActive(false);
            m_add24hoursRoot.gameObject.SetActive(false);
            m_buyStealthPanel.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        // When both timers reach zero, the last branch switches the layout to "available". That
        // hides alreadyHaveStealthRoot, so this block stops running on later frames.
        if (alreadyHaveStealthRoot.activeSelf)
        {
            if (stealthControlManager.GetStealthLeft > 0)
            {
                timeOutDesc.text = Game.Instance.Localizator.GetLoc("vro.app.options.OptionEnabled", "Auto-Sail activated !");
                timeOutText.text = VRStringUtils.FormatDuration(stealthControlManager.GetStealthLeft, Game.Instance.Localizator);
            }
            else if (stealthControlManager.GetStealthDelayLeft > 0)
            {
                timeOutDesc.text = Game.Instance.Localizator.GetLoc("vro.app.options.AvailableIn", "Auto-Sail on cooldown !");
                timeOutText.text = VRStringUtils.FormatDuration(stealthControlManager.GetStealthDelayLeft, Game.Instance.Localizator);
            }
            else
            {
                stealthControlManager.SetStealthMode();
                UpdateDisplay();
            }
        }
    }


    public void OnPurchaseButtonClick()
    {
        cardsManager.PurchaseAction(OnCardServiceResponse, BoatCardType.SM);
    }

    private void OnCardServiceResponse(bool response)
    {
        // A failed purchase leaves the display and stealth state unchanged.
        if (response)
        {
            // The purchase is recorded before refreshing, so the updated card count is shown when
            // the increment animation plays.
            stealthControlManager.StealthPurchase(true);
            UpdateDisplay();

            m_animStealthIncrement.Play();
        }
    }
}
