/*
 * Keeps a vertical ScrollRect, an optional Slider and optional top and bottom shadows consistent.
 * Each frame, Update compares the content's child count and height with cached values. On a change
 * it re-enables scrolling, forces a layout rebuild and may jump to the default position. Otherwise
 * it disables scrolling when the content fits the viewport and re-enables it when it no longer
 * fits. The slider and scroll rect drive each other through OnSliderMoved and OnScrollValueChange.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Basic behavior for a Scroll view handling shadows if any.
/// Can be used with scroll rect or scroll rect sliders.
/// </summary>
public class ScrollBehavior : MonoBehaviour
{
    [SerializeField]
    private ScrollRect m_scrollRect = null;

    [SerializeField]
    private Slider m_slider = null;

    [SerializeField]
    private GameObject m_shadowBot = null;

    [SerializeField]
    private GameObject m_shadowTop = null;

    /// <summary>
    /// Tracks whether Update last left scrolling on, which selects its branch.
    /// </summary>
    private bool m_isEnabled = true;

    [SerializeField]
    private bool m_canDisable = true;

    [SerializeField]
    private bool m_resetOnDisable = true;

    /// <summary>
    /// NaN and -1 never match real values, so the first Update always takes the content-changed
    /// branch.
    /// </summary>
    private float m_contentRectHeight = float.NaN;
    private int m_numChildren = -1;

    [SerializeField]
    private float m_defaultnormalizedValue = 1f;

    [SerializeField]
    private bool m_canResetToDefaultNormalizedValue = true;

    private void Start()
    {
        // Scroll rect changes push the position into the slider, and slider moves push it back.
        this.m_scrollRect.onValueChanged.AddListener(this.OnScrollValueChange);

        if (this.m_slider != null)
        {
            this.m_slider.onValueChanged.AddListener(this.OnSliderMoved);
        }
    }

    private void OnEnable()
    {
        // Runs the layout checks at once on enable instead of waiting for the next frame.
        this.Update();
    }

    private void OnDisable()
    {
        // When reset is on, both controls return to m_defaultnormalizedValue (for example 1, the
        // top of the content) and the shadows are recomputed.
        if (this.m_resetOnDisable)
        {
            if (this.m_slider != null)
            {
                this.m_slider.normalizedValue = this.m_defaultnormalizedValue;
            }

            if (this.m_scrollRect != null)
            {
                this.m_scrollRect.verticalNormalizedPosition = this.m_defaultnormalizedValue;
            }

            this._RefreshShadows();
        }
    }

    private void Update()
    {
        var numChildren = this.m_scrollRect.content.childCount;

        // The height is cached before ForceRebuildLayoutImmediate. If the rebuild changes it, the
        // next frame sees a mismatch and takes this branch again.
        if (this.m_numChildren != numChildren
            || float.IsNaN(this.m_contentRectHeight)
            || this.m_contentRectHeight != this.m_scrollRect.content.rect.height)
        {
            this.m_numChildren = numChildren;
            this.m_contentRectHeight = this.m_scrollRect.content.rect.height;
            this.m_isEnabled = true;
            this.m_scrollRect.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.m_scrollRect.GetComponent<RectTransform>());
            if (this.m_canResetToDefaultNormalizedValue)
            {
                this.m_scrollRect.verticalNormalizedPosition = this.m_defaultnormalizedValue;
            }

            if (this.m_slider != null)
            {
                this.m_slider.interactable = true;
                if (this.m_canResetToDefaultNormalizedValue)
                {
                    this.m_slider.normalizedValue = this.m_defaultnormalizedValue;
                }
            }
        }
        else if (this.m_isEnabled && this.m_canDisable)
        {
            // With content 300 high and a 400 viewport the content fits, so the slider is parked
            // and locked, the scroll rect is disabled and both shadows are hidden.
            if (this.m_contentRectHeight <= this.m_scrollRect.viewport.rect.height)
            {
                if (this.m_slider != null)
                {
                    this.m_slider.normalizedValue = this.m_defaultnormalizedValue;
                    this.m_slider.interactable = false;
                }

                this.m_scrollRect.verticalNormalizedPosition = this.m_defaultnormalizedValue;
                this.m_scrollRect.enabled = false;

                this.m_isEnabled = false;
                this._RefreshShadows(true);
                return;
            }

            this._RefreshShadows();
        }
        else
        {
            // Reached when scrolling is off or m_canDisable is false. Taller content turns
            // scrolling back on; otherwise the shadows stay hidden even if the scroll rect is
            // still enabled.
            if (this.m_contentRectHeight > this.m_scrollRect.viewport.rect.height)
            {
                if (this.m_slider != null)
                {
                    this.m_slider.interactable = true;
                }

                this.m_scrollRect.enabled = true;
                this.m_isEnabled = true;
                this._RefreshShadows();
            }
            else
            {
                this._RefreshShadows(true);
            }
        }
    }

    /// <summary>
    /// The top shadow shows below 0.99 and the bottom shadow above 0.01, where 1 is the top: at 0.5
    /// both show, at 1 only the bottom one does. SetActive is called only when the state actually
    /// changes.
    /// </summary>
    private void _RefreshShadows(bool shouldDeactivate = false)
    {
        if (shouldDeactivate)
        {
            if (this.m_shadowTop != null && this.m_shadowTop.activeSelf)
            {
                this.m_shadowTop.SetActive(false);
            }

            if (this.m_shadowBot != null && this.m_shadowBot.activeSelf)
            {
                this.m_shadowBot.SetActive(false);
            }

            return;
        }

        bool shouldBeActive;
        if (this.m_shadowTop != null)
        {
            shouldBeActive = this.m_scrollRect.verticalNormalizedPosition < 0.99f;
            if (shouldBeActive != this.m_shadowTop.activeSelf)
            {
                this.m_shadowTop.SetActive(shouldBeActive);
            }
        }

        if (this.m_shadowBot != null)
        {
            shouldBeActive = this.m_scrollRect.verticalNormalizedPosition > 0.01f;
            if (shouldBeActive != this.m_shadowBot.activeSelf)
            {
                this.m_shadowBot.SetActive(shouldBeActive);
            }
        }
    }

    /// <summary>
    /// Grab value of the slider if any otherwise scroll rect vertical normalized position value.
    /// </summary>
    /// <returns>value of the slider if any otherwise scroll rect vertical normalized position value</returns>
    public float GetValueSlider()
    {
        // Without a slider, the scroll position is returned. With one, the slider's raw value is
        // returned, which matches the normalized position only for a 0 to 1 range.
        if (this.m_slider == null)
        {
            return this.m_scrollRect.verticalNormalizedPosition;
        }

        return this.m_slider.value;
    }

    /// <summary>
    /// Force value to scroll rect and slider if any.
    /// </summary>
    /// <param name="value">value to set</param>
    public void ForceValue(float value)
    {
        // Moves the scroll rect first, then writes the same value into the slider.
        OnSliderMoved(value);
        OnScrollValueChange(value);
    }

    /// <summary>
    /// Method handling slider moved event dispatched by Unity.
    /// </summary>
    /// <param name="value">Slider value</param>
    public void OnSliderMoved(float value)
    {
        this.m_scrollRect.verticalNormalizedPosition = value;
    }

    /// <summary>
    /// Method handling scroll rect moved event dispatched by Unity.
    /// </summary>
    /// <param name="value">vertical rect normalized position</param>
    public void OnScrollValueChange(Vector2 value)
    {
        if (this.m_slider == null)
        {
            return;
        }

        // A NaN component falls back to the scroll rect's own position.
        if (float.IsNaN(value.y))
        {
            this.m_slider.normalizedValue = this.m_scrollRect.verticalNormalizedPosition;
        }
        else
        {
            this.m_slider.normalizedValue = value.y;
        }
    }

    /// <summary>
    /// Method handling scroll rect moved event dispatched by Unity. Following same signature as 
    /// ScrollRect verticalScrollbar.onValueChanged event (trough .AddListener(<this method>)).
    /// </summary>
    /// <param name="value">Scroll Rect or Scroll Bar vertical normalized position</param>
    public void OnScrollValueChange(float value = float.NaN)
    {
        if (this.m_slider == null)
        {
            return;
        }

        // Calling with no argument uses the NaN default and copies the scroll rect's current
        // position into the slider.
        if (float.IsNaN(value))
        {
            this.m_slider.normalizedValue = this.m_scrollRect.verticalNormalizedPosition;
        }
        else
        {
            this.m_slider.normalizedValue = value;
        }
    }
}
