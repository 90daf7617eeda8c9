/*
 * Chat list entry that shows one user's name and reports that user's id and name through
 * OnClickEvent when its ButtonScaleOnMouse is clicked. SetUserId stores the pair and formats the
 * label. The id "_communityMessages" marks the community entry, which gets the community text
 * color and the bottom line. The click listener is added in OnEnable and removed in OnDisable, so
 * a disabled entry reports nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChatButtonSelectUser : MonoBehaviour
{
    public Text ModelNameLabel;
    public GameObject ModelFlag;
    public GameObject ModelAvatar;

    public Image ModelColorBg;

    [SerializeField]
    private string m_valueId;

    [SerializeField]
    private string m_valueName;

    [SerializeField]
    private bool m_shouldHideFlag;

    [SerializeField]
    private GameObject m_bottomLine;

    [SerializeField]
    private Color m_defaultTextColor;

    [SerializeField]
    private Color m_communityTextColor;

    public GameObject UnreadGameobject;

    public ButtonScaleOnMouse ButtonScaleListener;

    public Action<string, string> OnClickEvent;

    public bool ShouldHideFlag
    {
        get
        {
            return m_shouldHideFlag;
        }

        set
        {
            m_shouldHideFlag = value;
            if(ModelFlag != null)
            {
                ModelFlag.SetActive(!value);
            }
        }
    }

    public void SetUserId(string valueId, string name = "")
    {
        m_valueId = valueId;
        m_valueName = name;

        // Spaces become non-breaking spaces so the Text component cannot wrap the name at them.
        ModelNameLabel.text = name.Replace(" ", "\u00A0");

        bool isCommunity = (valueId == "_communityMessages");
        // Colors apply only when both inspector colors have non-zero alpha; if either is left
        // transparent, the label keeps its current color.
        if (m_defaultTextColor.a > 0f && m_communityTextColor.a > 0f)
        {
            ModelNameLabel.color = isCommunity ? m_communityTextColor : m_defaultTextColor;
        }
        if (m_bottomLine != null)
        {
            m_bottomLine.SetActive(isCommunity);
        }
    }

    #region MonoBehaviour
    void OnEnable()
    {
        ButtonScaleListener.AddClickListener(_SendUserID);

        // Assigning through the property reapplies the flag's visibility from the serialized
        // value.
        ShouldHideFlag = m_shouldHideFlag;
    }

    void OnDisable()
    {
        ButtonScaleListener.RemoveClickListener(_SendUserID);
    }
    #endregion

    #region private
    private void _SendUserID()
    {
        if(OnClickEvent != null)
        {
            OnClickEvent(m_valueId, m_valueName);
        }
    }
    #endregion
}
