/*
 * Shows an end-of-race message in two animated phases. First it slides from above to a point above
 * the center while fading in and growing, then it slides to a resting spot near the top with lower
 * alpha and scale. Show sets the localized text and the DSQ label, and _Reset measures the
 * laid-out labels to work out the positions of the first tween. Update runs the state machine,
 * advancing whichever tween matches the state, interpolating alpha and scale from its percent, and
 * chaining phase two when phase one ends. The container, its CanvasGroup and both tweens are
 * looked up or created lazily on first use.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component handling the "Vous êtes arrivé!" feedback message when relevant.
/// </summary>
public class EndRaceMessage : Singleton<EndRaceMessage>
{
    /// <summary>
    /// The state the message is currently in.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Declaration order matters, because Show compares states with "&gt;" so that every state
        /// after Hidden blocks a new Show.
        /// </summary>
        Hidden,
        ShowingCenter,
        ShowingCorner,
        Done
    }

    private State m_state = State.Hidden;


    #region Inspector fields

    [Header("References")]
    [SerializeField] private Text m_labelMain;
    [SerializeField] private Text m_labelDSQ;
    [SerializeField] private RectTransform m_rootTransform;
    private CanvasGroup m_canvasGroup;
    private RectTransform m_labelsContainerTransform;

    [Header("Move tweens")]
    [SerializeField] private Tween.Setup m_tweenToCenterSetup;
    [SerializeField] private Tween.Setup m_tweenToCornerSetup;
    private Tween m_tweenToCenter;
    private Tween m_tweenToCorner;

    [Header("Alpha")]
    [SerializeField] private float m_origAlpha = 0f;
    [SerializeField] private float m_targetAlphaToCenter = 1f;
    [SerializeField] private float m_targetAlphaToCorner = .75f;

    [Header("Scale")]
    [SerializeField] private Vector3 m_origScale = new Vector3(.5f, .5f, 1f);
    [SerializeField] private Vector3 m_targetScaleToCenter = Vector3.one;
    [SerializeField] private Vector3 m_targetScaleToCorner = new Vector3(.75f, .75f, 1f);

    #endregion // Inspector fields


    #region Private variables

    private RectTransform _LabelsContainerTransform
    {
        get
        {
            if (m_labelsContainerTransform == null)
            {
                // Expects the first child to be the container holding both labels, and caches it
                // after the first lookup.
                m_labelsContainerTransform = transform.GetChild(0).GetComponent<RectTransform>();
            }
            return m_labelsContainerTransform;
        }
    }

    private CanvasGroup _CanvasGroup
    {
        get
        {
            if (m_canvasGroup == null)
            {
                // Alpha goes through a CanvasGroup on the container, so both labels fade together.
                m_canvasGroup = _LabelsContainerTransform.gameObject.GetOrAddComponent<CanvasGroup>();
            }
            return m_canvasGroup;
        }
    }

    private Tween _TweenToCenter
    {
        get
        {
            if (m_tweenToCenter == null)
            {
                // Both tweens drive the same container, and Update only ever advances the one that
                // matches the current state.
                m_tweenToCenter = new Tween(_LabelsContainerTransform.gameObject);
            }
            return m_tweenToCenter;
        }
    }

    private Tween _TweenToCorner
    {
        get
        {
            if (m_tweenToCorner == null)
            {
                m_tweenToCorner = new Tween(_LabelsContainerTransform.gameObject);
            }
            return m_tweenToCorner;
        }
    }

    /// <summary>
    /// Width of the widest active rect and the sum of all active heights, both measured in _Reset
    /// and used to derive the vertical positions.
    /// </summary>
    private Vector2 m_sizeDelta = Vector2.zero;
    private Vector2 m_origAnchoredPosition = Vector2.zero;
    private Vector2 m_targetAnchoredPosition = Vector2.zero;

    private bool m_isDSQ = false;

    #endregion // Private variables


    #region Behaviour methods

    private void OnEnable()
    {
        // A Hidden state is re-applied so the container goes inactive, and any other state goes
        // through Show.
        if (m_state == State.Hidden)
        {
            Hide();
        }
        else
        {
            Show(m_isDSQ);
        }
    }

    private void OnDisable()
    {
        // Rewinds alpha, scale and the first tween, and returns the state to Hidden.
        _Reset();
    }

    private void Update()
    {
        // exit early if not supposed to animate
        if (m_state == State.Hidden || m_state == State.Done)
        {
            return;
        }

        // check to animate
        if (m_state == State.ShowingCenter)
        {
            // continue or finish
            if (!_TweenToCenter.Update())
            {
                _AnimateToFinalPosition();
            }
            else
            {
                _SetAlpha(_TweenToCenter.Percent, m_origAlpha, m_targetAlphaToCenter);
                _SetScale(_TweenToCenter.Percent, m_origScale, m_targetScaleToCenter);
            }
        }
        else if (m_state == State.ShowingCorner)
        {
            // continue or finish
            if (!_TweenToCorner.Update())
            {
                // The exact end values are forced here, since the last in-progress percent may
                // fall short of 1.
                _SetAlpha(1f, m_targetAlphaToCenter, m_targetAlphaToCorner);
                _SetScale(1f, m_targetScaleToCenter, m_targetScaleToCorner);
                m_state = State.Done;
            }
            else
            {
                _SetAlpha(_TweenToCorner.Percent, m_targetAlphaToCenter, m_targetAlphaToCorner);
                _SetScale(_TweenToCorner.Percent, m_targetScaleToCenter, m_targetScaleToCorner);
            }
        }
    }

    #endregion // Behaviour methods


    #region Public methods

    /// <summary>
    /// Tells to show the "End of race" message when ready.
    /// </summary>
    /// <param name="isDSQ"><c>TRUE</c> for a DSQ version</param>
    public void Show(bool isDSQ)
    {
        // A call made during either phase or after Done is ignored, and Hide must run first before
        // the message can play again.
        if (m_state > State.Hidden)
        {
            return;
        }

        // setup
        Localizator loc = (Game.Instance != null ? Game.Instance.Localizator : null);
        // Without a localizator the previous text stays on the label.
        if (loc)
        {
            m_labelMain.text = loc.GetLoc(("vro.app.information." + (isDSQ ? "raceByLegInfoFinished" : "raceInfoArrivedBis")), string.Empty);
        }
        // The flag is stored in the same call so OnEnable can replay Show with the same variant.
        m_labelDSQ.gameObject.SetActive(m_isDSQ = isDSQ);

        // not the best way to handle it but since currently no game launch this popup with other active popup it's not a problem right now
        if (!_LabelsContainerTransform.gameObject.activeSelf)
        {
            _LabelsContainerTransform.gameObject.SetActive(true);
        }

        // animate
        _AnimateToCenter();
    }

    /// <summary>
    /// Tells to hide the "End of race" message when ready.
    /// </summary>
    public void Hide()
    {
        // Only deactivates the container; visuals are rewound by the next Show through _Reset.
        m_state = State.Hidden;
        _LabelsContainerTransform.gameObject.SetActive(false);
    }

    #endregion // Public methods


    #region Private methods

    private void _Reset()
    {
        m_state = State.Hidden;
        m_sizeDelta = Vector2.zero;

        // Includes this object's own rect and the container as well as the labels, so every active
        // rect adds to the summed height.
        RectTransform[] childRects = GetComponentsInChildren<RectTransform>();
        for (int i = 0, count = (childRects != null ? childRects.Length : 0); i < count; ++i)
        {
            RectTransform childRect = childRects[i];
            if (!childRect.gameObject.activeSelf)
            {
                continue;
            }

            // Forces the layout to be rebuilt so that sizeDelta reflects the newly set text before
            // it is read.
            LayoutRebuilder.ForceRebuildLayoutImmediate(childRect);
            m_sizeDelta.x = Mathf.Max(childRect.sizeDelta.x, m_sizeDelta.x);
            m_sizeDelta.y += childRect.sizeDelta.y;
        }

        // A percent of 0 selects the origin values, so the message starts small and at the
        // starting alpha.
        _SetAlpha(0f, m_origAlpha, m_targetAlphaToCenter);
        _SetScale(0f, m_origScale, m_targetScaleToCenter);
        // For example, with a summed height of 100 and an origin scale y of 0.5, the start y is
        // 100*1.5*0.5 = 75 and the target y is 100*0.5*1 - 300 = -250.
        m_origAnchoredPosition = new Vector2(0f, m_sizeDelta.y * 1.5f * m_origScale.y);
        m_targetAnchoredPosition = new Vector2(0f, m_sizeDelta.y * 0.5f * m_targetScaleToCenter.y - m_sizeDelta.y * 3f);
        // The tween is only configured here and advances once Update sees ShowingCenter.
        _TweenToCenter.TweenPos(m_origAnchoredPosition, m_targetAnchoredPosition, m_tweenToCenterSetup.TransitionType, m_tweenToCenterSetup.TimeS, m_tweenToCenterSetup.DelayS, doFixSpeed : true);
    }

    /// <summary>
    /// Starts the first part of the animation.
    /// </summary>
    private void _AnimateToCenter()
    {
        // _Reset sets the state to Hidden, so the state has to be assigned after it.
        _Reset();
        m_state = State.ShowingCenter;
    }

    /// <summary>
    /// Starts the second part of the animation, if relevant..
    /// </summary>
    private void _AnimateToFinalPosition()
    {
        m_state = State.ShowingCorner;

        _SetAlpha(0f, m_targetAlphaToCenter, m_targetAlphaToCorner);
        _SetScale(0f, m_targetScaleToCenter, m_targetScaleToCorner);
        // Matches the target of phase one so the move continues without a jump, then ends at a
        // fixed y of -12.
        m_origAnchoredPosition = new Vector2(0f,  m_sizeDelta.y * 0.5f * m_targetScaleToCenter.y - m_sizeDelta.y * 3f);
        m_targetAnchoredPosition = new Vector2(0f, -12f);
        _TweenToCorner.TweenPos(m_origAnchoredPosition, m_targetAnchoredPosition, m_tweenToCornerSetup.TransitionType, m_tweenToCornerSetup.TimeS, m_tweenToCornerSetup.DelayS, doFixSpeed : true);
    }

    private void _SetAlpha(float percent, float origAlpha, float targetAlpha)
    {
        // Clamps the percent to [0,1] and interpolates linearly, for example 0.5 between 1 and
        // 0.75 gives 0.875.
        _CanvasGroup.alpha = (percent <= 0F ? origAlpha : (percent >= 1F ? targetAlpha : origAlpha + (targetAlpha - origAlpha) * percent));
    }

    private void _SetScale(float percent, Vector3 origScale, Vector3 targetScale)
    {
        // Uses the same clamped linear interpolation as the alpha, applied to each scale
        // component.
        _LabelsContainerTransform.localScale = (percent <= 0F ? origScale : (percent >= 1F ? targetScale : origScale + (targetScale - origScale) * percent));
    }

    #endregion // Private methods
}
