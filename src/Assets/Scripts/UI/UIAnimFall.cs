/*
 * Plays a one-shot drop-in for a UI element: it fades in, moves from its start anchored position
 * to m_targetPosition, squashes and springs back, then fades out. _Reset restores the start state
 * and re-arms five tweens, and Play calls it and sets m_isPlaying. Update then ticks every tween
 * until none reports activity, and at that point calls _Reset to stop and re-arm. Start must run
 * first, because it creates the tweens and sets the m_isInit flag that Play and _Reset check.
 */
using UnityEngine;

public class UIAnimFall : MonoBehaviour
{
    [SerializeField] private float m_animationTimeS = 1f;
    [SerializeField] private float m_impactScale = 1.2f;
    [SerializeField][Range(0.01f, 0.99f)] private float m_fallTotalAnimationTimeRatio = 0.75f;
    [SerializeField] private Transitions.Type m_fallTweenTransition = Transitions.Type.easeInBack;
    [SerializeField][Range(0.01f, 1f)] private float m_targetAlpha = 1f;
    [SerializeField][Range(0.01f, 0.99f)] private float m_alphaTotalAnimationTimeRatio = 0.10f;
    [SerializeField] private bool m_shouldPlayOnEnable = true;
    [SerializeField] private RectTransform m_rectTransform;
    [SerializeField] private Vector2 m_targetPosition;

    private CanvasGroup m_canvasGroup;
    private Tween m_tweenFall, m_tweenImpactForth, m_tweenImpactBack, m_tweenAlphaForth, m_tweenAlphaBack;
    private Vector2 m_startPosition;
    private bool m_isPlaying;
    private bool m_isInit;

    void Start()
    {
        if (m_rectTransform == null)
        {
            m_rectTransform = GetComponent<RectTransform>();
        }

        if (m_canvasGroup == null)
        {
            m_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        }

        m_startPosition = m_rectTransform.anchoredPosition;
        _SetAlpha(0f);

        m_tweenFall = new Tween(this);
        m_tweenImpactForth = new Tween(this);
        m_tweenImpactBack = new Tween(this);
        m_tweenAlphaForth = new Tween(this);
        m_tweenAlphaBack = new Tween(this);

        m_isInit = true;

        if (m_shouldPlayOnEnable)
        {
            // On the first enable, OnEnable runs before Start and Play returns early on m_isInit,
            // so this call is what starts the first play.
            Play();
        }
    }

    void OnEnable()
    {
        if (m_shouldPlayOnEnable)
        {
            Play();
        }
    }

    void OnDisable()
    {
        _Reset();
    }

    public void Play()
    {
        // Calls made while already playing are ignored, so repeated calls do not restart the
        // animation midway.
        if (!m_isInit || !isActiveAndEnabled || m_isPlaying)
        {
            return;
        }

        _Reset();
        m_isPlaying = true;
    }

    void Update()
    {
        if (!m_isPlaying)
        {
            return;
        }

        bool done = true;

        // All five tweens are updated every frame without short-circuiting, so a finished tween
        // does not keep the others from advancing.
        if (m_tweenAlphaForth.Update()) done = false;
        if (m_tweenAlphaBack.Update()) done = false;
        if (m_tweenFall.Update()) done = false;
        if (m_tweenImpactForth.Update()) done = false;
        if (m_tweenImpactBack.Update()) done = false;

        if (done)
        {
            // Returns the element to hidden at its start position and re-arms the tweens, leaving
            // m_isPlaying false until the next Play.
            _Reset();
        }
    }

    private void _Reset()
    {
        if (!m_isInit)
        {
            return;
        }

        m_isPlaying = false;

        _SetAlpha(0f);

        m_rectTransform.anchoredPosition = m_startPosition;
        m_rectTransform.localScale = Vector3.one;

        // With the defaults, the total is 1s, the fall takes 0.75s and each alpha fade takes 0.1s.
        float fallAnimationTime = m_animationTimeS * m_fallTotalAnimationTimeRatio;
        float alphaAnimationTime = m_animationTimeS * m_alphaTotalAnimationTimeRatio;

        m_tweenAlphaForth.TweenFunctionFloat(_SetAlpha, 0f, m_targetAlpha, Transitions.Type.linear, alphaAnimationTime, 0f);
        // A start offset of 0.9s lets the 0.1s fade-out end exactly at the 1s total.
        m_tweenAlphaBack.TweenFunctionFloat(_SetAlpha, m_targetAlpha, 0f, Transitions.Type.linear, alphaAnimationTime, m_animationTimeS - alphaAnimationTime);
        m_tweenFall.TweenPos(m_targetPosition, m_fallTweenTransition, fallAnimationTime, 0f, true);

        // Half of the time left after the fall, 0.125s with the defaults, is shared by the squash
        // and the spring-back.
        float impactDelay = (m_animationTimeS - fallAnimationTime) * 0.5f;

        // The squash stretches x to m_impactScale and y to 2 minus it, 1.2 and 0.8 by default,
        // keeping the two axes summed at 2. The two impact tweens are offset by fallAnimationTime
        // and fallAnimationTime plus impactDelay, 0.75s and 0.875s by default, so the spring-back
        // follows the squash.
        m_tweenImpactForth.TweenScale(Vector3.one, new Vector3(m_impactScale, 2f - m_impactScale, 1f), Transitions.Type.easeOut, impactDelay, fallAnimationTime, true);
        m_tweenImpactBack.TweenScale(new Vector3(m_impactScale, 2f - m_impactScale, 1f), Vector3.one, Transitions.Type.easeOut, impactDelay, fallAnimationTime + impactDelay, true);
    }

    private void _SetAlpha(float value)
    {
        m_canvasGroup.alpha = value;
    }
}
