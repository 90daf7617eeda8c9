/*
 * Shows a text bubble with an optional title header, and hides it again on request. When
 * hideOnDown is set, releasing the left mouse button outside the bubble's rectangle also hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningBubble : MonoBehaviour
{
    [SerializeField] private Text m_labelTitle;
    [SerializeField] private Text m_labelContent;
    [SerializeField] private GameObject m_header;
    [SerializeField] private bool hideOnDown;

    public bool IsShown
    {
        get { return gameObject != null && gameObject.activeSelf; }
    }

    public void Show(string content, string title = null)
    {
        // Show acts as a toggle: calling it while shown closes the bubble and discards the new
        // content.
        if (IsShown)
        {
            Hide();
            return;
        }

        if (content == null || content.Length == 0)
        {
            return;
        }

        m_labelTitle.text = title;
        m_labelContent.text = content;

        // The header is visible only when a title is given, including an empty one.
        m_header.SetActive(title != null);

        gameObject.SetActive(true);
        // Rebuilds the layout immediately so the bubble fits its new text in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    private void Update()
    {
        if (hideOnDown && IsShown && Input.GetMouseButtonUp(0) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition))
        {
            Hide();
        }
    }

    public void Hide()
    {
        if (IsShown)
        {
            m_labelTitle.text = null;
            m_labelContent.text = null;
            gameObject.SetActive(false);
        }
    }
}
