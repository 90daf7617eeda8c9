using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manage the graphics of the autoSail
/// </summary>
public class AutoSailControlManager : MonoBehaviour {
    [SerializeField]
    private OverlayPopupBase popup;

    [SerializeField]
    private GameObject useAutoSailSimpleRoot;

    [SerializeField]
    private Text m_AddAutoSailLabel;

    [SerializeField]
    private Text m_addDuration;

    [SerializeField]
    private Text m_labelExtendedTime;

    [SerializeField]
    private GameObject m_purchaseContainer;

    [SerializeField]
    private GameObject alreadyHaveAutoSailRoot;

    [SerializeField]
    private Text cardCostText;

    [SerializeField]
    private Text cardPossessedText;

    [SerializeField]
    private GameObject redCirclePicto;

    [SerializeField]
    private ButtonScaleOnMouse purchaseButton;

    [SerializeField]
    private float newTimeDisplayDelay = 1f;

    [SerializeField]
    private UIAnimFall m_animAutoSailIncrement;

    private CardsManager cardsManager;

    void Awake() {
        cardsManager = CardsManager.Instance;

        m_AddAutoSailLabel.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.AutoSailDescription", "Add 24h ?"), Game.ServerSettings.autoSailDurationInHour.ToString());

        // more Infos Page
        m_labelExtendedTime.text = "+" + Game.ServerSettings.autoSailDurationInHour.ToString() + Game.Instance.Localizator.GetLoc("vro.app.general.HourShort", "h");
        m_addDuration.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.options.AutoSailPeriod", "Add 24h ?"), Game.ServerSettings.autoSailDurationInHour.ToString());
    }

    void OnEnable() {

        // init graphics
        _RefreshView();

        // update when auto sail value changed
        SailControlManager sailControlManager = SailControlManager.Instance;
        if (sailControlManager != null)
            sailControlManager.AddUpdateListener(_OnUpdate);

        // update cards possessed when popup is closed (may have used cards)
        OverlayPopupCreditsShop.Instance.OnPlayerCardsUpdated += _RefreshView;

    }

    void OnDisable() {
        SailControlManager sailControlManager = SailControlManager.Instance;
        if (sailControlManager != null)
            sailControlManager.RemoveUpdateListener(_OnUpdate);

        OverlayPopupCreditsShop osm = OverlayPopupCreditsShop.Instance;
        if (osm != null)
            osm.OnPlayerCardsUpdated -= _RefreshView;
    }

    /// <summary>
    /// Triggered from button to purchase a auto sail card
    /// </summary>
    public void OnPurchaseButtonClick() {
        cardsManager.PurchaseAction(OnCardServiceResponse, BoatCardType.AS, -1, true);
    }

    /// <summary>
    /// Function that is called by cardManager when the service "buycard.automaticSail" responds
    /// </summary>
    /// <param name="success"></param>
    void OnCardServiceResponse(bool success) {
        SailControlManager sailControlManager = SailControlManager.Instance;
        if (success && sailControlManager) {
            sailControlManager.IncrementAutoSails();
            m_animAutoSailIncrement.Play();
        }
        _RefreshView();
    }

    #region Graphics

    /// <summary>
    /// Function that refresh the view of the autoSail card
    /// </summary>
    public void _RefreshView() {
        StopAllCoroutines();
        StartCoroutine(_RefreshViewCoroutine());
    }

    IEnumerator _RefreshViewCoroutine() {
        // get diff cards cost (0 -> it's the first time AS is bought)
        cardsManager.FormatCardCostText(cardCostText, cardPossessedText, redCirclePicto, BoatCardType.AS, 0);

        // set the autoSail correspond texte for active/unactive
        SailControlManager sailControlManager = SailControlManager.Instance;
        if (sailControlManager == null) {
            useAutoSailSimpleRoot.SetActive(false);
            alreadyHaveAutoSailRoot.SetActive(false);
            m_addDuration.gameObject.SetActive(false);
        } else if (sailControlManager.IsAutoSailActivated) {
            // Already have AutoSail
            useAutoSailSimpleRoot.SetActive(false);
            alreadyHaveAutoSailRoot.SetActive(true);

            // wait a little before displaying the added time -> more dynamic
            if (!m_addDuration.gameObject.activeSelf) {
                m_purchaseContainer.SetActive(false);
                yield return new WaitForSeconds(newTimeDisplayDelay);
            }

            m_addDuration.gameObject.SetActive(true);
            m_purchaseContainer.SetActive(true); // show purchase button
        } else {
            // don't have AutoSail yet
            if (m_addDuration.gameObject.activeSelf)
                m_purchaseContainer.SetActive(false);

            useAutoSailSimpleRoot.SetActive(true);
            alreadyHaveAutoSailRoot.SetActive(false);
            m_addDuration.gameObject.SetActive(false);
            m_purchaseContainer.SetActive(true);
        }

        yield return null;
    }

    #endregion Graphics


    #region CallBack
    /// <summary>
    /// It is the matching function of UpdateListener.
    /// It is call when a valid value is found.
    /// </summary>
    void _OnUpdate(BoatAction boatAction) {
        _RefreshView();
    }

    #endregion CallBack
}
