using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bubble of a tapped boat rental point: its name, boats and catamarans available, lowest price, and its site's link
/// </summary>
public class BoatRentalBubble : MonoBehaviour
{
    public static BoatRentalBubble Instance { get; private set; }

    [SerializeField] private Text m_labelName;
    [SerializeField] private Text m_labelBoats;
    [SerializeField] private Text m_labelPrice;

    private POI m_poi;

    void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void Show(BoatRentalPointDisplayer boatRental)
    {
        m_poi = boatRental.Data;
        if (m_poi == null)
            return;
        m_labelName.text = m_poi.name;
        m_labelBoats.text = string.Format("{0} / {1}", m_poi.nbBoatAvailable, m_poi.nbCataAvailable);
        m_labelPrice.text = m_poi.priceMin.ToString("0");
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    // Link button
    public void OnLinkClick()
    {
        if (m_poi != null && !string.IsNullOrEmpty(m_poi.link))
            Application.OpenURL(m_poi.link);
    }
}
