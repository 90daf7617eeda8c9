/*
 * A two-state switch drawn with a Slider: the first choice moves the handle to maxValue and sets
 * Value true, the second moves it to minValue and sets Value false. InvokeFirstChoice and
 * InvokeSecondChoice set the target position and fire the matching UnityEvent, and Update eases
 * the slider toward that target each frame. The Force variants also snap the slider there at once.
 * Toggle flips between the two choices and is hooked to this object's ButtonScaleOnMouse click in
 * Awake. IsEnabled passes the enabled state on to the buttons and greys and fades the visuals.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ToggleSlider : MonoBehaviour
{
      [SerializeField] private Slider currentSlider;

      private bool value;

      /// <summary>
      /// Target position that Update eases the slider toward; the choice methods set it to maxValue
      /// or minValue.
      /// </summary>
      private float displayValue;

      private bool m_isBackgroundColorSet;

      [SerializeField] private CanvasGroup m_rootCanvasGroup;
      [SerializeField] private Image m_background;
      /// <summary>
      /// Background colour captured once, on the first IsEnabled assignment, so repeated disabling
      /// greys the real colour rather than an already greyed one.
      /// </summary>
      private Color m_backgroundColor;

      [SerializeField] private ButtonScaleOnMouse m_buttonFirstChoice;
      [SerializeField] private ButtonScaleOnMouse m_buttonSecondChoice;
      [SerializeField] private ButtonScaleOnMouse m_buttonSlider;
      /// <summary>
      /// Slider position restored in OnDisable; Awake sets it to the slider's maxValue.
      /// </summary>
      private float originalValue = 1f;
      private bool m_isEnabled = true;

      [SerializeField] private float m_alphaOnDisabled = 0.5f;
      
      [SerializeField] private UnityEvent onFirstChoice = new UnityEvent();
      [SerializeField] private UnityEvent onSecondChoice = new UnityEvent();

      public event UnityAction OnFirstChoice
      {
            add { onFirstChoice.AddListener(value); }
            remove { onFirstChoice.RemoveListener(value); }
      }
      
      public event UnityAction OnSecondChoice
      {
            add { onSecondChoice.AddListener(value); }
            remove { onSecondChoice.RemoveListener(value); }
      }

      public bool Value
      {
            get { return value; }
      }

      public bool IsEnabled
      {
            get { return m_isEnabled; }
            set
            {
                  m_isEnabled = value;

                  if (m_buttonFirstChoice != null)
                        m_buttonFirstChoice.IsEnabled = value;
                  if (m_buttonSecondChoice != null)
                        m_buttonSecondChoice.IsEnabled = value;
                  // Disabling snaps the slider to its target, so it does not stay mid-animation.
                  if (value == false && currentSlider.value != displayValue)
                        currentSlider.value = displayValue;
                  // m_buttonSlider is used without a null check, so it must be assigned.
                  m_buttonSlider.IsEnabled = value;

                  var buttonScaleOnMouse = GetComponent<ButtonScaleOnMouse>();
                  if (buttonScaleOnMouse != null)
                        buttonScaleOnMouse.IsEnabled = value;

                  if (m_background != null)
                  {
                        if (m_isBackgroundColorSet == false)
                        {
                              m_backgroundColor = m_background.color;
                              m_isBackgroundColorSet = true;
                        }
                        if (value == false)
                        {
                              // The grey level is a quarter of the RGB sum and alpha is kept; for
                              // example (0.8, 0.4, 0.4) sums to 1.6 and gives grey 0.4.
                              float greyValue = Mathf.Clamp01((m_backgroundColor.r + m_backgroundColor.g + m_backgroundColor.b) * 0.25f);
                              m_background.color = new Color(greyValue, greyValue, greyValue, m_backgroundColor.a);
                        }
                        else
                        {
                              m_background.color = m_backgroundColor;
                        }
                  }

                  if (m_rootCanvasGroup != null)
                  {
                        // A disabled switch fades the whole group to m_alphaOnDisabled and blocks
                        // input.
                        m_rootCanvasGroup.alpha = value ? 1f : m_alphaOnDisabled;
                        m_rootCanvasGroup.blocksRaycasts = value;
                        m_rootCanvasGroup.interactable = value;
                  }
            }
      }
      
      void Awake()
      {
            originalValue = currentSlider.maxValue;
            value = originalValue == currentSlider.maxValue;
            displayValue = currentSlider.value;
            if (GetComponent<ButtonScaleOnMouse>() != null)
                  GetComponent<ButtonScaleOnMouse>().AddClickListener(Toggle);

            // Applies the serialized enabled state again, so the buttons, background and canvas
            // group match it from the start.
            IsEnabled = m_isEnabled;
      }

      void Start()
      {

      }

      public void InvokeFirstChoice()
      {
            displayValue = currentSlider.maxValue;
            value = true;

            onFirstChoice?.Invoke();
      }

      public void InvokeSecondChoice()
      {
            displayValue = currentSlider.minValue;
            value = false;

            onSecondChoice?.Invoke();
      }

      public void ForceFirstdChoice()
      {
            InvokeFirstChoice();
            // Snaps the slider instead of waiting for Update to ease it.
            currentSlider.value = displayValue;
      }

      public void ForceSecondChoice()
      {
            InvokeSecondChoice();
            currentSlider.value = displayValue;
      }

      public void Toggle()
      {
            // The current Value picks the other choice: false goes to the first, true to the
            // second.
            if (!value)
            { 
                  InvokeFirstChoice();
                  return;
            }


            InvokeSecondChoice();
      }

      public void Update()
      {
            if (currentSlider.value != displayValue)
            {
                  // Eases a fixed fraction each frame: at 60 fps t is about 0.167, so the first
                  // step from 0 toward 1 lands near 0.167.
                  currentSlider.value = Mathf.Lerp(currentSlider.value, displayValue, Time.deltaTime * 10f);
            }
      }

      private void OnDisable()
      {
            // Disabling resets the slider, its target and Value to the original position, so the
            // switch reappears there without animating.
            currentSlider.value = originalValue;
            displayValue = originalValue;
            value = originalValue == currentSlider.maxValue;
      }
}
