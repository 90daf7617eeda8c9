/*
 * Confirmation overlay that shows either the upgrade text or the purchase text. _Setup reads the
 * string form of its data as a bool, so "True" shows the upgrade text. Text that does not parse
 * sets the flag to false, and null data keeps the serialized value. Awake always points Instance
 * at the latest instance.
 */
using System.Collections;
using UnityEngine;

public class OverlayPopupSubscriptionPurchaseConfirm : OverlayPopupBase
{
    [SerializeField]
    private bool m_isUpgrade = false;
    [SerializeField]
    private GameObject m_purchaseTextGameObject;
    [SerializeField]
    private GameObject m_upgradeTextGameObject;

    public static OverlayPopupSubscriptionPurchaseConfirm Instance { get; private set; }

    void Awake()
    {
        Instance = this;	
    }

    protected override IEnumerator _Setup(object data)
    {
        yield return base._Setup(data);

        if (data != null)
        {
            bool.TryParse(data.ToString(), out m_isUpgrade);
        }

        m_upgradeTextGameObject.SetActive(m_isUpgrade);
        m_purchaseTextGameObject.SetActive(!m_isUpgrade);
    }
}
