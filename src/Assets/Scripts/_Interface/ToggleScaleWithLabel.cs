/*
 * A button that steps through a set number of phases (2 to 5) instead of firing a single press.
 * SetPhase checks the phase and can force sibling toggles under the same canvas group back to
 * Idle. It then updates the checker, background colour, swapped game objects and label colour from
 * per-phase tables. The private Phase setter wraps SetPhase and raises the two toggle events only
 * when SetPhase succeeds, and Toggle drives it with NextPhase. With auto-toggle on, Toggle is
 * registered on the inherited click listener, so each click advances one phase.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ToggleScaleWithLabel : ButtonScaleWithLabel
{
      /// <summary>
      /// Per-phase label colours, applied only when their own ShouldApplyOnPhaseChange flag is set.
      /// </summary>
      [SerializeField] protected Colors m_textColors;
      /// <summary>
      /// When true, setting this toggle to any non-Idle phase sends every other
      /// ToggleScaleWithLabel under _CanvasGroup to Idle, so it behaves like a radio group.
      /// </summary>
      [SerializeField] protected bool m_idleOthers = false;
      [SerializeField] protected Image m_checker;
      /// <summary>
      /// Current phase; Start also reads it to decide whether the checker starts visible.
      /// </summary>
      [SerializeField] protected TogglePhase m_phase;
      [SerializeField] protected Image m_backgroundImage;
      [SerializeField] protected Colors m_buttonColors;
      [SerializeField] private GameObjectSwap m_gameObjectSwap;
      
      [SerializeField] protected bool m_autoToggle = true;
      /// <summary>
      /// Number of phases including the one at index 0; SetPhase rejects indices above m_numPhases
      /// - 1, and NextPhase wraps modulo this count.
      /// </summary>
      [SerializeField] [Range(2, 5)] private int m_numPhases = 2;

      /// <summary>
      /// Raised with the new phase after a successful change through Phase; the Obj variant also
      /// passes the toggle that changed.
      /// </summary>
      [SerializeField] protected ToggleScaleWithLabelClickEvent m_toggleEventListener = new ToggleScaleWithLabelClickEvent();
      [SerializeField] protected ToggleScaleWithLabelClickEventWithObj m_toggleEventListenerObj = new ToggleScaleWithLabelClickEventWithObj();

      //-----------------------------------------------------------------------
      public bool IsAutoToggle
      {
            get { return m_autoToggle; }
            set 
            { 
                  // Rewires the click listener at once, so the change takes effect without
                  // re-enabling the component.
                  m_autoToggle = value;
                  _SetToggleListener();
            }
      }

      /// <summary>
      /// Get the max indexed phase
      /// </summary>
      public TogglePhase MaxPhase
      {
            // Example: with m_numPhases = 3 the highest phase is (TogglePhase)2.
            get { return (TogglePhase)(m_numPhases - 1); }
      }

      /// <summary>
      /// Access the phase
      /// </summary>
      public TogglePhase Phase
      {
            get { return m_phase; }
            private set 
            {
                  // A rejected phase leaves all state untouched and fires no events.
                  if (SetPhase(value) == false)
                        return;

                  m_toggleEventListener?.Invoke(value);
                  m_toggleEventListenerObj?.Invoke(value, this); 
            }
      }

      public TogglePhase NextPhase
      {
            // Wraps around: with m_numPhases = 3, phase 2 gives (2 + 1) % 3 = 0, and phase 0 gives
            // 1.
            get { return (TogglePhase)(((int)m_phase+1) % m_numPhases); }
      }
      
      protected override void Start()
      {
            base.Start();

            // The checker is visible only for phases above 0, the same rule SetPhase applies on
            // later changes.
            if (m_checker != null)
                  m_checker.gameObject.SetActive((int)m_phase > 0);
      }

      public override void OnEnable()
      {
            base.OnEnable();

            // Re-registers Toggle on each enable; _SetToggleListener removes it first, so it is
            // never added twice.
            _SetToggleListener();
      }

      protected override void OnDestroy()
      {
            base.OnDestroy();
            // Clears toggle listeners added at runtime; RemoveAllListeners does not touch
            // persistent listeners set in the Inspector.
            RemoveAllToggleEventListeners();
      }
      
      //-----------------------------------------------------------------------
      public virtual bool SetPhase(TogglePhase phase)
      {
            // Only the upper bound is checked here; an out-of-range phase is logged and returns
            // false before any state changes.
            if ((int)phase > m_numPhases - 1)
            {
                  Debug.LogErrorFormat("[SetPhase] phase {0} is out of bounds".ColorTo("ff4000ff"), phase);
                  return false;
            }

            if (m_idleOthers && phase != TogglePhase.Idle)
            {
                  // The search covers the whole _CanvasGroup hierarchy, including this toggle,
                  // hence the self check. Others are changed through SetPhase directly, so their
                  // toggle events do not fire, and their Idle call does not recurse because Idle
                  // skips this block.
                  ToggleScaleWithLabel[] otherToggles = _CanvasGroup.GetComponentsInChildren<ToggleScaleWithLabel>();
                  foreach (ToggleScaleWithLabel toggle in otherToggles)
                  {
                        if (toggle != this)
                              toggle.SetPhase(TogglePhase.Idle);
                  }
            }

            m_phase = phase;

            // Phases above 0 count as active: they show the checker and, in idle-others mode, turn
            // off background raycasts.
            bool isPhaseValid = (int)phase > 0;

            // enabling checker
            if (m_checker != null)
                  m_checker.gameObject.SetActive(isPhaseValid);

            // applying color on image background
            if (m_buttonColors.ShouldApplyOnPhaseChange)
                  m_backgroundImage.color = m_buttonColors.Get(phase);

            // swapping gameObjects
            if (m_gameObjectSwap.ShouldApplyOnPhaseChange)
                  m_gameObjectSwap.SetPhase(phase);
            
            // applying color on text
            if (m_textColors.ShouldApplyOnPhaseChange) 
                  TextColor = m_textColors.Get(phase);

            // In radio mode an active toggle's background image stops catching raycasts, so it
            // cannot be clicked through that image until it is returned to Idle.
            if (m_idleOthers)
                  m_backgroundImage.raycastTarget = !isPhaseValid;
            return true;
      }

      /// <summary>
      /// Toggle next phase
      /// </summary>
      public void Toggle()
      {
            // Goes through the Phase setter so listeners are notified; the last phase wraps to 0.
            Phase = NextPhase;
      }

      /// <summary>
      /// All four add and remove overloads ignore null listeners.
      /// </summary>
      public void AddToggleEventListener(UnityAction<TogglePhase> eventListener)
      {
            if (eventListener == null)
                  return;

            m_toggleEventListener.AddListener(eventListener);
      }

      public void AddToggleEventListener(UnityAction<TogglePhase, ToggleScaleWithLabel> eventListener)
      {
            if (eventListener == null)
                  return;

            m_toggleEventListenerObj.AddListener(eventListener);
      }

      public void RemoveToggleEventListener(UnityAction<TogglePhase> eventListener)
      {
            if (eventListener == null)
                  return;

            m_toggleEventListener.RemoveListener(eventListener);
      }

      public void RemoveToggleEventListener(UnityAction<TogglePhase, ToggleScaleWithLabel> eventListener)
      {
            if (eventListener == null)
                  return;

            m_toggleEventListenerObj.RemoveListener(eventListener);
      }

      public void RemoveAllToggleEventListeners()
      {
            m_toggleEventListener.RemoveAllListeners();
            m_toggleEventListenerObj.RemoveAllListeners();
      }

      public override void RemoveAllClickListeners()
      {
            base.RemoveAllClickListeners();

            // Clearing the click listeners also drops Toggle, so it is put back while auto-toggle
            // is on.
            if (m_autoToggle)
                  m_onClickListener.AddListener(Toggle);
      }
      
      private void _SetToggleListener()
      {
            // Removing before adding keeps at most one Toggle registration, whether this runs from
            // OnEnable or from the IsAutoToggle setter.
            m_onClickListener.RemoveListener(Toggle);

            if (m_autoToggle)
                  m_onClickListener.AddListener(Toggle);
      }
      
      /// <summary>
      /// Per-phase colour table that can be edited in the Inspector; Get maps Phase1 to Phase4 to
      /// their fields and any other phase, Idle included, to Idle.
      /// </summary>
      [Serializable]
      public struct Colors
      {
            public bool ShouldApplyOnPhaseChange;
            public Color Idle;
            public Color Phase1;
            public Color Phase2;
            public Color Phase3;
            public Color Phase4;

            public Color Get(TogglePhase togglePhase)
            {
                  switch (togglePhase)
                  {
                        case TogglePhase.Phase1: 
                              return Phase1;
                        case TogglePhase.Phase2: 
                              return Phase2;
                        case TogglePhase.Phase3: 
                              return Phase3;
                        case TogglePhase.Phase4: 
                              return Phase4;
                        default: 
                              return Idle;
                  }
            }
      }

      /// <summary>
      /// Per-phase game object set; SetPhase activates only the object for the given phase,
      /// deactivates the rest and skips unassigned slots, and any phase outside Phase1 to Phase4
      /// shows the Idle object.
      /// </summary>
      [Serializable]
      public struct GameObjectSwap
      {
            public bool ShouldApplyOnPhaseChange;
            public GameObject Idle;
            public GameObject Phase1;
            public GameObject Phase2;
            public GameObject Phase3;
            public GameObject Phase4;

            public void SetPhase(TogglePhase togglePhase)
            {
                  switch (togglePhase)
                  {
                        case TogglePhase.Phase1:
                              if (Idle != null) Idle.SetActive(false);
                              if (Phase1 != null) Phase1.SetActive(true);
                              if (Phase2 != null) Phase2.SetActive(false);
                              if (Phase3 != null) Phase3.SetActive(false);
                              if (Phase4 != null) Phase4.SetActive(false);
                              break;
                        case TogglePhase.Phase2:
                              if (Idle != null) Idle.SetActive(false);
                              if (Phase1 != null) Phase1.SetActive(false);
                              if (Phase2 != null) Phase2.SetActive(true);
                              if (Phase3 != null) Phase3.SetActive(false);
                              if (Phase4 != null) Phase4.SetActive(false);
                              break;
                        case TogglePhase.Phase3:
                              if (Idle != null) Idle.SetActive(false);
                              if (Phase1 != null) Phase1.SetActive(false);
                              if (Phase2 != null) Phase2.SetActive(false);
                              if (Phase3 != null) Phase3.SetActive(true);
                              if (Phase4 != null) Phase4.SetActive(false);
                              break;
                        case TogglePhase.Phase4:
                              if (Idle != null) Idle.SetActive(false);
                              if (Phase1 != null) Phase1.SetActive(false);
                              if (Phase2 != null) Phase2.SetActive(false);
                              if (Phase3 != null) Phase3.SetActive(false);
                              if (Phase4 != null) Phase4.SetActive(true);
                              break;
                        default:
                              if (Idle != null) Idle.SetActive(true);
                              if (Phase1 != null) Phase1.SetActive(false);
                              if (Phase2 != null) Phase2.SetActive(false);
                              if (Phase3 != null) Phase3.SetActive(false);
                              if (Phase4 != null) Phase4.SetActive(false);
                              break;
                  }
            }
      }
}
