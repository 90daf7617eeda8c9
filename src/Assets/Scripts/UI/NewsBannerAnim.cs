/*
 * Scrolling news banner. Setting the text lays out the label and widens the slider's rect to fit
 * it. Update then lowers the slider's normalized value from 1 toward 0 at m_speed per second,
 * wrapping back to 1. The static NewsText stores the text in _newsText, so a banner enabled later
 * picks it up in OnEnable; setting it with no instance only stores it. Clicking opens the news
 * popup found in Awake. On destroy the stored text is dropped if the news button's count is zero
 * or less.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NewsBannerAnim : Singleton<NewsBannerAnim>
{
    #region Public properties
    public static string NewsText
    {
        get
        {
            if (Singleton<NewsBannerAnim>.Instance == null)
            {
                return null;
            }
            return Singleton<NewsBannerAnim>.Instance.CurrentNewsText;
        }
        set
        {
            _newsText = value;
            if (Singleton<NewsBannerAnim>.Instance == null)
            {
                return;
            }
            Singleton<NewsBannerAnim>.Instance.CurrentNewsText = value;
        }
    }

    public string CurrentNewsText
    {
        get { return m_currentNewsText; }
        set
        {
            m_currentNewsText = _newsText = value;
            m_slider.normalizedValue = m_val = 1f;
            m_container.SetActive(false);
            // Null or empty text leaves the container hidden.
            if (string.IsNullOrEmpty(value))
            {
                m_labelNews.text = value;
            }
            else
            {
                m_labelNews.text = value;
                m_container.SetActive(true);

                // set horizontalFit to Preferred, rebuild layout
                m_labelNewsContentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                m_labelNewsContentSizeFitter.enabled = true;
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_labelNews.transform.parent.GetComponent<RectTransform>());
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_labelNews.GetComponent<RectTransform>());

                // update slider's rect.offsetMin.x
                float widthScale = m_button != null ? Mathf.Max(1.0f, m_button.MaxScale.x) : 1.0f;
                float widthIcon = m_iconNews.GetComponent<RectTransform>().rect.width * widthScale;
                float newOffsetMinX = (m_labelNews.GetComponent<RectTransform>().rect.width * 0.5f + m_widthMargin) * widthScale;
                RectTransform rectTransform = m_slider.GetComponent<RectTransform>();
                Vector2 offsetMin = rectTransform.offsetMin;
                offsetMin.x = -newOffsetMinX;
                rectTransform.offsetMin = offsetMin;
                offsetMin = rectTransform.offsetMax;
                offsetMin.x = newOffsetMinX + widthIcon;
                rectTransform.offsetMax = offsetMin;
            }
        }
    }
    #endregion


    #region Statics
    private static string _newsText = null;
    #endregion

    #region Inspector
    [SerializeField]
    private float m_speed = 0.05f;

    [SerializeField]
    private Slider m_slider;

    [SerializeField]
    private Text m_labelNews;

    [SerializeField]
    private Image m_iconNews;

    [SerializeField]
    private GameObject m_container;

    [SerializeField]
    private float m_widthMargin = 10.0f;
    #endregion

    #region Private

    private ContentSizeFitter m_labelNewsContentSizeFitter;
    private ButtonScaleOnMouse m_button;
    private string m_currentNewsText;
    private float m_val = 1f;

    private OverlayPopupNews m_popupNews;
    #endregion

    #region MonoBehaviour functions
    protected override void OnAwake()
    {
        base.OnAwake();

        m_container.SetActive(false);
        m_labelNewsContentSizeFitter = m_labelNews.GetComponent<ContentSizeFitter>();
        m_button = m_container.GetComponentInChildren<ButtonScaleOnMouse>();
        if (m_button != null)
        {
            m_button.AddClickListener(_OnClick);
        }

        // The lookup happens once. Without a manager or a matching popup, clicks do nothing and
        // OnDestroy keeps the stored text.
        m_popupNews = LobbyPopupManager.Instance != null ? LobbyPopupManager.Instance.FindPopupByTag("PopupNews") as OverlayPopupNews : null;
    }

    void OnEnable()
    {
        m_val = 1f;
        CurrentNewsText = _newsText;
    }

    private void OnDestroy()
    {
        if (m_popupNews != null)
        {
            BtnNotif button = m_popupNews.GetButtonNews;
            if (button != null && button.Value <= 0)
            {
                _newsText = null;
            }
        }
    }

    private void Update()
    {
        // At the default speed of 0.05, one full pass from 1 to 0 takes 20 seconds.
        m_val -= Time.deltaTime * m_speed;
        if (m_val < 0f)
        {
            m_val += 1f;
        }
        m_slider.normalizedValue = m_val;
    }
    #endregion

    #region Privates
    private void _OnClick()
    {
        if (m_popupNews != null)
        {
            m_popupNews.Open();
        }
    }
    #endregion
}
