/*
 * Animates a UI element's scale in response to pointer events, dispatches click listeners and
 * mirrors an enabled state onto a CanvasGroup. The pointer handlers only set m_targetScale and the
 * over and down flags, and Update then eases the target RectTransform's local scale toward that
 * target each frame. Each public pointer handler applies its change through a NoLink method. If
 * that method accepts the event, the handler forwards the same NoLink call to every non-null
 * linked button, so a group of buttons reacts as one. Clicks go to the override events whenever
 * any override listener is registered, otherwise to the normal events, and sounds play through
 * SoundsManager when an instance exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ButtonScaleOnMouse : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
  public object Data;
  /// <summary>
  /// Target scales for hover, press and rest; z is 1 in all three by default, so only width and
  /// height change.
  /// </summary>
  public Vector3 m_scaleOver = new Vector3(1.05f, 1.05f, 1.0f);
  public Vector3 m_scaleDown = new Vector3(0.95f, 0.95f, 1.0f);
  public Vector3 m_scaleUp = new Vector3(1.0f, 1.0f, 1.0f);

  [SerializeField]
  protected RectTransform m_targetRectTransform;

  [SerializeField]
  protected Image m_background;

  [SerializeField]
  protected Text m_label;

  [SerializeField]
  protected CanvasGroup m_canvasGroup;
  
  [SerializeField]
  protected float m_scaleSpeed = 15.0f;

  [SerializeField]
  protected bool m_isEnabled = true;

  [SerializeField]
  protected bool m_isClickableIfDisable;

  [SerializeField]
  protected float m_alphaOnDisable = 0.5f;

  [SerializeField]
  protected bool m_doBlockRaycastIfDisable;

  [SerializeField]
  protected List<ButtonScaleOnMouse> m_linkedButtons = new List<ButtonScaleOnMouse>();

  /// <summary>
  /// The scale Update eases toward; the pointer handlers set it, and OnEnable and OnDisable reset
  /// it to m_scaleUp.
  /// </summary>
  protected Vector3 m_targetScale;
  /// <summary>
  /// Snap tolerance that Update checks on x and y only; z differences are never compared.
  /// </summary>
  protected Vector3 m_epislonScale = new Vector3(0.01f, 0.01f, 1.0f);
  protected bool m_isOver;
  protected bool m_isDown;

  [SerializeField]
  protected UnityEngine.Events.UnityEvent m_onClickListener = new UnityEngine.Events.UnityEvent();
  
  [SerializeField]
  protected ButtonScaleOnMouseClickEvent m_onClickListenerThis = new ButtonScaleOnMouseClickEvent();
  protected UnityEngine.Events.UnityEvent m_onClickListenerOverride = new UnityEngine.Events.UnityEvent();
  protected ButtonScaleOnMouseClickEvent m_onClickListenerThisOverride = new ButtonScaleOnMouseClickEvent();
  /// <summary>
  /// Holds one entry per override listener added, shared by both override events; while it is
  /// non-empty, OnPointerClick calls only the override events. Entries are matched by hash code, so
  /// each removal drops one equal hash value if present.
  /// </summary>
  protected List<int> m_overrideListenerHashCodes = new List<int>();

  [SerializeField]
  private SoundAction soundOnUp = SoundAction.tap;

  [SerializeField]
  private SoundAction soundOnDown = SoundAction.defaultClick;
  
  [SerializeField]
  private SoundAction soundOnHover = SoundAction.hover;

  public Image Background
  {
    get
    {
      // Looked up once under the target transform and cached; if no target or Image is found it
      // stays null and is searched again on the next read.
      if(m_background == null)
        m_background = _TargetRectTransform != null ? _TargetRectTransform.GetComponentInChildren<Image>() : null;
      return m_background;
    }
  }

  public Text Text
  {
    get
    {
      // Same lazy, cached lookup as Background, for a Text component.
      if(m_label == null)
        m_label = _TargetRectTransform != null ? _TargetRectTransform.GetComponentInChildren<Text>() : null;
      return m_label;
    }
  }

  public virtual string Label
  {
    get
    {
      return Text == null ? null : Text.text;
    }
    set
    {
      if(Text != null)
        Text.text = value;
    }
  }

  public virtual bool IsEnabled
  {
    get{ return m_isEnabled; }
    set
    {
      // The flag is stored before the reduced-mode early return, so the pointer handlers honor it
      // even when the CanvasGroup is left untouched.
      m_isEnabled = value;
      
      // Reading _CanvasGroup adds a CanvasGroup to this GameObject when it has none.
      if (_CanvasGroup != null)
      {
        ReducedModeManager manager = Game.Instance != null ? Game.Instance.ReducedModeManager : null;
        // While reduced mode is active and the manager claims this button, alpha and interactivity
        // are left to the manager.
        if (manager != null
          && manager.IsInReducedMode
          && manager.HandlesButton(this))
          return;

        _CanvasGroup.alpha = value ? 1.0f : m_alphaOnDisable;
        // A disabled button stays interactable and raycast-blocking when either option is set:
        // with m_doBlockRaycastIfDisable it swallows pointer events that the handlers' guard then
        // ignores, while m_isClickableIfDisable alone lets clicks reach the listeners.
        _CanvasGroup.interactable = value == true || m_isClickableIfDisable == true || m_doBlockRaycastIfDisable == true;
        _CanvasGroup.blocksRaycasts = _CanvasGroup.interactable;
      }
    }
  }

  private RectTransform _TargetRectTransform
  {
    get
    {
      // GetComponentInChildren checks this GameObject first, inactive children included, so on a
      // UI object this resolves to its own RectTransform unless another was assigned.
      if (m_targetRectTransform == null)
        m_targetRectTransform = GetComponentInChildren<RectTransform>(true);

      return m_targetRectTransform;
    }
  }

  protected CanvasGroup _CanvasGroup
  {
    get
    {
      if (m_canvasGroup == null)
      {
        if ((m_canvasGroup = GetComponent<CanvasGroup>()) == null)
          m_canvasGroup = gameObject.AddComponent<CanvasGroup>();
      }
      return m_canvasGroup;
    }
  }

  public bool IsDown
  {
    get { return m_isDown; }
  }

  public Vector3 MaxScale
  {
    get
    {
      Vector3 maxScale = Vector3.zero;
      // Component-wise maximum of the three states; with the defaults this gives (1.05, 1.05,
      // 1.0).
      maxScale.x = Mathf.Max(m_scaleUp.x, m_scaleOver.x, m_scaleDown.x);
      maxScale.y = Mathf.Max(m_scaleUp.y, m_scaleOver.y, m_scaleDown.y);
      maxScale.z = Mathf.Max(m_scaleUp.z, m_scaleOver.z, m_scaleDown.z);
      return maxScale;
    }
  }

  protected virtual void Awake()
  {
    // Runs the setter on the serialized value so the CanvasGroup matches it from the start.
    IsEnabled = m_isEnabled;
  }

  public virtual void OnEnable()
  {
    if (_TargetRectTransform != null)
      _TargetRectTransform.localScale = m_targetScale = m_scaleUp;
  }
  
  private void OnDisable()
  {
    // Resets scale and flags so a button disabled mid-press or mid-hover comes back at rest and
    // not still pressed.
    if (_TargetRectTransform != null)
      _TargetRectTransform.localScale = m_targetScale = m_scaleUp;

    m_isOver = false;
    m_isDown = false;
  }

  protected virtual void OnDestroy()
  {
    // RemoveAllClickListeners is virtual, so subclasses clear their own events here as well.
    RemoveAllClickListeners();
    RemoveAllOverrideClickListeners();
  }

  // Update is called once per frame
  void Update()
  {
    if(_TargetRectTransform == null)
      return;

    Vector3 cscale = _TargetRectTransform.localScale;
    // Once the snap below has set the exact target, this check stops further work.
    if (cscale == m_targetScale)
      return;

    // Vector3.Lerp clamps its factor to 0..1, so each frame closes a fixed fraction of the gap. At
    // speed 15 and 60 fps the factor is 0.25, taking x from 1.0 toward 1.05 to 1.0125 on the first
    // frame. At very low frame rates the factor reaches 1 and the scale jumps straight to the
    // target.
    _TargetRectTransform.localScale = Vector3.Lerp(cscale, m_targetScale, Time.deltaTime * m_scaleSpeed);
    // The gap is measured from the scale before this frame's step; once it is within 0.01 on both
    // x and y, for example 1.045 against 1.05, the scale is set exactly to the target.
    Vector3 devScale = m_targetScale - cscale;
    if (Mathf.Abs(devScale.x) <= m_epislonScale.x && Mathf.Abs(devScale.y) <= m_epislonScale.y)
      _TargetRectTransform.localScale = m_targetScale;
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    // If this button rejects the event, linked buttons are not told either and no sound plays.
    if (OnPointerEnterNoLink(eventData) == false)
      return;

    int linkedBtnCount = m_linkedButtons.Count;
    for (int i = 0; i < linkedBtnCount; i++)
    {
      ButtonScaleOnMouse btn;
      if ((btn = m_linkedButtons[i]) == null)
        continue;
      // Linked buttons get only the NoLink call, so their own links are not followed, a cycle of
      // links cannot recurse, and only this button plays the sound.
      btn.OnPointerEnterNoLink(eventData);
    }

    if (SoundsManager.Instance != null)
      SoundsManager.Instance.TryPlaySound(soundOnHover);
  }
  
  public bool OnPointerEnterNoLink(PointerEventData eventData)
  {
    // Same guard in every handler: a disabled button reacts only when clickable-if-disabled is set
    // and block-raycast-if-disabled is not.
    if (m_isEnabled == false && (m_isClickableIfDisable == false || m_doBlockRaycastIfDisable == true))
      return false;

    m_isOver = true;
    // Entering while still pressed keeps the pressed scale.
    m_targetScale = m_isDown ? m_scaleDown : m_scaleOver;

    return true;
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    if (OnPointerExitNoLink(eventData) == false)
      return;

    int linkedBtnCount = m_linkedButtons.Count;
    for (int i = 0; i < linkedBtnCount; i++)
    {
      ButtonScaleOnMouse btn;
      if ((btn = m_linkedButtons[i]) == null)
        continue;

      btn.OnPointerExitNoLink(eventData);
    }
  }
  
  public bool OnPointerExitNoLink(PointerEventData eventData)
  {
    if (m_isEnabled == false && (m_isClickableIfDisable == false || m_doBlockRaycastIfDisable == true))
      return false;

    m_isOver = false;
    // Leaving while pressed keeps the pressed scale; otherwise the button returns to rest.
    m_targetScale = m_isDown ? m_scaleDown : m_scaleUp;

    return true;
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    if (OnPointerDownNoLink(eventData) == false)
      return;

    int linkedBtnCount = m_linkedButtons.Count;
    for (int i = 0; i < linkedBtnCount; i++)
    {
      ButtonScaleOnMouse btn;
      if ((btn = m_linkedButtons[i]) == null)
        continue;

      btn.OnPointerDownNoLink(eventData);
    }

    if (SoundsManager.Instance != null)
      SoundsManager.Instance.TryPlaySound(soundOnDown);
  }

  public bool OnPointerDownNoLink(PointerEventData eventData)
  {
    if (m_isEnabled == false && (m_isClickableIfDisable == false || m_doBlockRaycastIfDisable == true))
      return false;
    
    m_isDown = true;
    m_targetScale = m_scaleDown;

    return true;
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    if (OnPointerUpNoLink(eventData) == false)
      return;

    int linkedBtnCount = m_linkedButtons.Count;
    for (int i = 0; i < linkedBtnCount; i++)
    {
      ButtonScaleOnMouse btn;
      if ((btn = m_linkedButtons[i]) == null)
        continue;

      btn.OnPointerUpNoLink(eventData);
    }
  }
  
  public bool OnPointerUpNoLink(PointerEventData eventData)
  {
    if (m_isEnabled == false && (m_isClickableIfDisable == false || m_doBlockRaycastIfDisable == true))
      return false;

    m_isDown = false;
    // Releasing while over the button returns to the hover scale, and elsewhere to rest.
    m_targetScale = m_isOver ? m_scaleOver : m_scaleUp;

    return true;
  }

  public virtual void OnPointerClick(PointerEventData eventData)
  {
    if (m_isEnabled == false && (m_isClickableIfDisable == false || m_doBlockRaycastIfDisable == true))
      return;

    // Any registered override replaces the normal events entirely; after one
    // AddOverrideClickListener call, listeners added with AddClickListener are skipped until that
    // override is removed.
    if (m_overrideListenerHashCodes.Count > 0)
    {
      if(m_onClickListenerOverride != null)
        m_onClickListenerOverride.Invoke();

      if(m_onClickListenerThisOverride != null)
        m_onClickListenerThisOverride.Invoke(this);
    }
    else
    {
      if(m_onClickListener != null)
        m_onClickListener.Invoke();

      if(m_onClickListenerThis != null)
        m_onClickListenerThis.Invoke(this);
    }

    // The soundOnUp sound plays here on click, after the listeners, not in OnPointerUp.
    if (SoundsManager.Instance != null)
      SoundsManager.Instance.TryPlaySound(soundOnUp);
  }

  public void AddClickListener(UnityEngine.Events.UnityAction listener)
  {
    // Null listeners are ignored here and in the other add and remove methods.
    if(listener != null)
      m_onClickListener.AddListener(listener);
  }

  public void AddClickListener(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> listener)
  {
    if(listener != null)
      m_onClickListenerThis.AddListener(listener);
  }

  public void AddOverrideClickListener(UnityEngine.Events.UnityAction listener)
  {
    if(listener != null)
    {
      m_onClickListenerOverride.AddListener(listener);
      // Recording the hash is what makes OnPointerClick switch to the override events.
      m_overrideListenerHashCodes.Add(listener.GetHashCode());
    }
  }

  public void AddOverrideClickListener(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> listener)
  {
    if(listener != null)
    {
      m_onClickListenerThisOverride.AddListener(listener);
      m_overrideListenerHashCodes.Add(listener.GetHashCode());
    }
  }

  public void RemoveClickListener(UnityEngine.Events.UnityAction listener)
  {
    if(listener != null)
      m_onClickListener.RemoveListener(listener);
  }

  public void RemoveClickListener(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> listener)
  {
    if(listener != null)
      m_onClickListenerThis.RemoveListener(listener);
  }
  
  public void RemoveClickListenerOverride(UnityEngine.Events.UnityAction listener)
  {
    if(listener != null)
    {
      m_onClickListenerOverride.RemoveListener(listener);
      m_overrideListenerHashCodes.Remove(listener.GetHashCode());
    }
  }

  public void RemoveClickListenerOverride(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> listener)
  {
    if(listener != null)
    {
      m_onClickListenerThisOverride.RemoveListener(listener);
      m_overrideListenerHashCodes.Remove(listener.GetHashCode());
    }
  }

  public virtual void RemoveAllClickListeners()
  {
    m_onClickListener.RemoveAllListeners();
    m_onClickListenerThis.RemoveAllListeners();
  }
  
  public void RemoveAllOverrideClickListeners()
  {
    m_onClickListenerOverride.RemoveAllListeners();
    m_onClickListenerThisOverride.RemoveAllListeners();
    // Clearing the hashes returns clicks to the normal events.
    m_overrideListenerHashCodes.Clear();
  }
}
