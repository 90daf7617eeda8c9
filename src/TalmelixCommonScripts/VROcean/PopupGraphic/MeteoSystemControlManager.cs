/*
 * Runs a fading weather-forecast purchase popup, optionally branded with a partner link and logo
 * taken from server settings. Toggle, Open and Close drive the opened flag and the FadeUI, while
 * Update closes the popup on a mouse press outside both this panel and the winds list.
 * PurchaseCardMeteoSystem swaps the content for a loading view and asks CardsManager to buy a WF
 * card; OnMeteoSystemPurchased unlocks the forecast through WindsListController on success and
 * closes the popup in every case.
 */
using UnityEngine;
using UnityEngine.UI;

public class MeteoSystemControlManager : MonoBehaviour
{
    [SerializeField]
    private GameObject meteoSystemPopupContainer;
    [SerializeField]
    private GameObject loadingContainer;
    [SerializeField]
    private GameObject contentContainer;
    [SerializeField]
    private GameObject brandingContainer;
    [SerializeField]   
    private FadeUI fadeUI;
    [SerializeField]
    private WindsListController windsListController;

    [SerializeField]
    private Text cardCostText;
    [SerializeField]
    private Text cardPossessedText;
    [SerializeField]
    private GameObject redCirclePicto;

    [SerializeField]
    private ButtonScaleOnMouse brandingLinkBtn;
    [SerializeField]
    private Image brandingLogo;

    [SerializeField]
    private GameObject m_defaultMainPanelBg;

    /// <summary>
    /// Background used when branding is shown; m_defaultMainPanelBg is used otherwise.
    /// </summary>
    [SerializeField]
    private GameObject m_circleCutMainPanelBgContainer;

    private CardsManager cardsManager;

    /// <summary>
    /// True between Open and Close; Update only watches outside clicks while it is set.
    /// </summary>
    private bool opened = false;

    private void Start()
    {
        meteoSystemPopupContainer.SetActive(false);
        loadingContainer.SetActive(false);
        contentContainer.SetActive(true);
        opened = false;
        // Captured once here; Open skips the cost text when it is null.
        cardsManager = CardsManager.Instance;
    }

    private void OnDisable()
    {
        // Resetting alpha to 0 means the next Open fades in from fully transparent.
        opened = false;
        fadeUI.CurrentAlpha = 0f;
        meteoSystemPopupContainer.SetActive(false);
    }

    void Update()
    {
        // Closes while the left button is held anywhere outside both this panel and the winds
        // list, so clicks inside the list keep the popup open.
        if (opened && Input.GetMouseButton(0) && !RectTransformUtility.RectangleContainsScreenPoint( GetComponent<RectTransform>(), Input.mousePosition) && !RectTransformUtility.RectangleContainsScreenPoint(windsListController.GetComponent<RectTransform>(), Input.mousePosition))
        {
            Close();
        }
    }

    /// <summary>
    /// Show or hide the popup from a button
    /// </summary>
    public void Toggle()
    {
        // While the loading view is shown, Toggle calls Open instead, which restores the content
        // view.
        if (opened && !loadingContainer.activeSelf)
        {
            Close();
         }
        else
        {
            Open();
        }
    }

    public void Open()
    {
        opened = true;
        meteoSystemPopupContainer.SetActive(true);
        contentContainer.SetActive(true);
        loadingContainer.SetActive(false);

        // Branding needs both the partner URL and the logo; if either is empty the plain
        // background is used.
        if (string.IsNullOrEmpty(Game.ServerSettings.weatherPartnerUrl) || string.IsNullOrEmpty(Game.ServerSettings.weatherPartnerLogo)) // Condition for old versions    
            _SetupBrandingContainer(false);
        else
            _SetupBrandingContainer(true);

        // Fading from the current alpha lets an interrupted close fade back in without a jump.
        fadeUI.m_alphas = new Vector2(fadeUI.CurrentAlpha, 1f);
        fadeUI.Play(false);

        if (cardsManager != null)
        {
            // Shows the WF card cost and stock using the same formatting CardsManager applies to
            // other card types.
            cardsManager.FormatCardCostText(cardCostText, cardPossessedText, redCirclePicto, BoatCardType.WF, 0);
        }
    }

    void _SetupBrandingContainer(bool isActive)
    {
        if (!isActive)
        {
            brandingContainer.SetActive(false);
            m_defaultMainPanelBg.SetActive(true);
            m_circleCutMainPanelBgContainer.SetActive(false);
            return;
        }
        brandingContainer.SetActive(true);
        m_defaultMainPanelBg.SetActive(false);
        m_circleCutMainPanelBgContainer.SetActive(true);

        // Clears the previous listener so repeated Open calls don't stack link handlers.
        brandingLinkBtn.RemoveAllClickListeners();
        PlayerMe player = Game.Instance.PlayersManager.Me;
        // The server URL is a format string filled with the player's latitude and longitude as
        // arguments 0 and 1, captured at open time.
        string weatherPartnerUrl = string.Format(Game.ServerSettings.weatherPartnerUrl, player.Latitude.ToString(), player.Longitude.ToString());

        // The link opens through Constants.OpenURL with a localized warning title and message, in
        // a new target.
        brandingLinkBtn.AddClickListener(() => {
            Constants.OpenURL(weatherPartnerUrl, true,
                Game.Instance.Localizator.GetLoc("vro.app.general.Warning", "Warning"),
                Game.Instance.Localizator.GetLoc("vro.app.general.externalPage", "You will be redirected to an external page")
                , "_blank"
            );
        });

        // The logo loads asynchronously; when the texture arrives it is applied with aspect ratio
        // preserved.
        StartCoroutine(ImageUtils.LoadImage(Game.ServerSettings.weatherPartnerLogo, (Texture2D texture) =>
        {
            ImageUtils.SetTextureToImage(texture, brandingLogo, true, false, 100f, true, false);
            brandingLogo.preserveAspect = true;
        }, true, false, false, false, null));
    }

    public void Close()
    {
        // Close also drops the branding listener; Open registers a fresh one.
        brandingLinkBtn.RemoveAllClickListeners();
        opened = false;
        // Fades from the current alpha down to 0.
        fadeUI.m_alphas = new Vector2(fadeUI.CurrentAlpha, 0f);
        fadeUI.Play(true);
    }

    /// <summary>
    /// Called when touching the purchase button
    /// </summary>
    public void PurchaseCardMeteoSystem()
    {
        // Shows the loading view until the purchase callback runs.
        contentContainer.SetActive(false);
        loadingContainer.SetActive(true);

        cardsManager.PurchaseAction(OnMeteoSystemPurchased, BoatCardType.WF, -1, true);
    }

    /// <summary>
    /// Called back function from the service.
    /// </summary>
    public void OnMeteoSystemPurchased(bool response)
    {
        if (response)
        {
            // Only a successful purchase unlocks the forecast.
            windsListController.PurchaseMeteoSystem();
        }
        // Closes whether or not the purchase succeeded.
        Close();
    }
}
