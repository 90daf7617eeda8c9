/*
 * Turns one click into a two-step confirmation: clicking the main button hides it and shows the
 * confirm button, which is the only button that receives the listeners added here. While
 * confirming, releasing the left mouse button outside this RectTransform restores the main button
 * and hides the confirm button. Enabling or disabling the component resets both buttons to the
 * start state.
 */
using UnityEngine;

public class ButtonsGroupConfirmation : MonoBehaviour
{
  [SerializeField]
  private ButtonScaleOnMouse m_btnMain;

  [SerializeField]
  private ButtonScaleOnMouse m_btnConfirm;

  private GameObject m_btnConfirmGo;

  private GameObject m_btnMainGo;

  private RectTransform m_transform;

  [SerializeField]
  private FadeOutToDeactivate m_fadeOutMain;

  [SerializeField]
  private FadeOutToDeactivate m_fadeOutConfirm;

  private bool m_isConfirmation;


  private void Awake()
  {
    // Clears the main button's existing click listeners so only _OnMainClick runs on it.
    m_btnMain.RemoveAllClickListeners();
    m_btnMain.AddClickListener(_OnMainClick);

    m_btnMainGo = m_btnMain.gameObject;
    m_btnConfirmGo = m_btnConfirm.gameObject;

    m_transform = GetComponent<RectTransform>();
  }

  private void OnEnable()
  {
    m_btnMainGo.gameObject.SetActive(true);
    // Activating and then deactivating lets the confirm button's components run OnEnable and
    // OnDisable, which for a ButtonScaleOnMouse resets its scale and pointer flags before it ends
    // up hidden.
    m_btnConfirmGo.gameObject.SetActive(true);
    m_btnConfirmGo.gameObject.SetActive(false);

    m_isConfirmation = false;
  }

  private void OnDisable()
  {
    m_btnMainGo.gameObject.SetActive(true);
    m_btnConfirmGo.gameObject.SetActive(true);
    m_btnConfirmGo.gameObject.SetActive(false);

    m_isConfirmation = false;
  }

  private void Update()
  {
    if (m_isConfirmation == true && Input.GetMouseButtonUp(0) == true && RectTransformUtility.RectangleContainsScreenPoint(m_transform, Input.mousePosition) == false)
    {
      m_btnMainGo.gameObject.SetActive(true);

      // An inactive confirm button is cycled on and off to reset it; an active one fades out
      // through its FadeOutToDeactivate.
      if(m_btnConfirmGo.activeSelf == false)
      {
        m_btnConfirmGo.SetActive(true);
        m_btnConfirmGo.SetActive(false);
      }
      else
        m_fadeOutConfirm.Deactivate();

      m_isConfirmation = false;
    }
  }

  public void AddClickListener(UnityEngine.Events.UnityAction listener)
  {
    m_btnConfirm.AddClickListener(listener);
  }

  public void AddClickListener(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> listener)
  {
    m_btnConfirm.AddClickListener(listener);
  }

  public void AddOverrideClickListener(UnityEngine.Events.UnityAction listener)
  {
    m_btnConfirm.AddOverrideClickListener(listener);
  }

  public void AddOverrideClickListener(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> listener)
  {
    m_btnConfirm.AddOverrideClickListener(listener);
  }

  private void _OnMainClick()
  {
    if(m_btnMainGo.activeSelf == false)
    {
      m_btnMainGo.SetActive(false);
      m_btnMainGo.SetActive(true);
    }
    else
      m_fadeOutMain.Deactivate();

    m_btnConfirmGo.SetActive(true);
    m_isConfirmation = true;
  }
}
