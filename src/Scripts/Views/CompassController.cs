/*
 * Runs the in-game heading compass. Drag and tap input comes from the base class and sets
 * AngleDegrees, which is clamped and sent to the HeadingControlManager. Each pointer release also
 * commits the heading, clears an aground flag and may start or stop the recommended-sail popup. In
 * the other direction, the manager's update listener is registered in Start and removed in
 * OnDestroy. It writes the manager heading through the base setter, which skips the SetHeading
 * call, then sets the auto-TWA toggle phase and rotates the wind arrow.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CompassController : BaseCompasContoller<CompassController>
{
    [SerializeField]
    private ToggleScaleWithIcon m_changeSailButton;

    [SerializeField]
    private ToggleScaleWithIcon m_toggleAutoTwa;

    [SerializeField]
    private RectTransform m_twdArrowTransform;

    /// <summary>
    /// Enabling or disabling the compass also does the same to the auto-TWA toggle, on top of the
    /// base alpha and raycast handling.
    /// </summary>
    public override bool IsEnabled
    {
        get
        {
            return base.IsEnabled;
        }
        set
        {
            base.IsEnabled = value;

            m_toggleAutoTwa.IsEnabled = value;
        }
    }

    /// <summary>
    /// Resolves the singleton lazily and caches it. A null result is looked up again on every
    /// access.
    /// </summary>
    private HeadingControlManager _HeadingControlManager { get { if (m_headingControlManager == null) m_headingControlManager = Singleton<HeadingControlManager>.Instance; return m_headingControlManager; } }

    public override float AngleDegrees
    {
        get
        {
            return base.AngleDegrees;
        }
        set
        {
            // The value is clamped before the comparison, so the early return compares the same
            // form that the base setter stores. An unchanged heading skips the base sound and
            // label work and the manager call.
            float newVal = MathsUtils.ClampAngle360(value);
            if (m_angleDegrees == newVal)
                return;

            base.AngleDegrees = newVal;

            _HeadingControlManager.SetHeading(m_angleDegrees, false);
        }
    }
    private HeadingControlManager m_headingControlManager;
    private Vector3 m_twdArrowEuler = Vector3.zero;
    /// <summary>
    /// Read once in Start from the current race problem. It is cleared on the first pointer release
    /// that finds a PlayerManager.
    /// </summary>
    private bool m_isAground;

    /// <summary>
    /// The recommendation logic in OnPointerUp runs only while this time is in the past. At its
    /// default of DateTime.MinValue, it runs on every release.
    /// </summary>
    public System.DateTime timeNextRecommandation;

    void Start()
    {
        // Disables the base equality check, because the AngleDegrees override does its own check
        // on the clamped value.
        m_shouldCheckAngleDegrees = false;

        Game game = Game.Instance;
        FSM fsm = (game != null) ? game.FSM : null;

        var stateInGame = (fsm != null) ? (fsm.CurrState as StateInGame) : null;

        // Each link in the chain is null-checked, and any missing link counts as not aground.
        m_isAground = stateInGame != null && stateInGame.RaceInfos != null && stateInGame.RaceInfos.problem == RaceProblem.aground;

        HeadingControlManager headingControlManager = Singleton<HeadingControlManager>.Instance;
        headingControlManager.AddUpdateListener(_OnHeadingControlUpdate);
        // Called once right away so the dial, toggle and wind arrow match the current state
        // without waiting for the first update.
        _OnHeadingControlUpdate(headingControlManager.BoatAction);
    }

    void OnDestroy()
    {
        if(_HeadingControlManager != null)
        {
            _HeadingControlManager.RemoveUpdateListener(_OnHeadingControlUpdate);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        // The base sets Down only when the pixel-perfect check passes. Presses outside the dial
        // leave the sail button and icons alone.
        if(m_currState != CompassState.Down)
        {
            return;
        }

        m_changeSailButton.IsEnabled = false;

        HideHeadingValidation();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        m_changeSailButton.IsEnabled = true;
		
        base.OnPointerUp(eventData);

        // Runs on every release, both after a drag and after a one-degree tap nudge.
        _HeadingControlManager.Heading = m_angleDegrees;

        if(m_isAground)
        {
            Game game = Game.Instance;
            PlayerManager pm = (game != null) ? game.PlayerManager : null;
            if (pm != null)
            {
                // If there is no PlayerManager, the flag stays set and the clear is tried again on
                // the next release.
                pm.RemoveAllProblemFlags(RaceProblem.aground);
                m_isAground = false;
            }
        }

        if (timeNextRecommandation < System.DateTime.Now)
        {
            Game game = Game.Instance;
            PlayersManager pm = (game != null) ? game.PlayersManager : null;
            PlayerMe me = (pm != null) ? pm.Me : null;

            // Compares the best sail with and without sail level. If they differ, the popup is
            // shown. If they match, the popup is shown only when the player's manual sail differs
            // and auto sail is off. Otherwise it is stopped.
            Constants.SailsId sailMesureWanted = SailControlManager.Instance.GetBestSail();
            Constants.SailsId sailBestforTWA = SailControlManager.Instance.GetBestSail(optimalWithSailLevel: false);

            if (sailBestforTWA != sailMesureWanted)
            {
                if (CoroutineManagerPopupRecommandedSail.Instance)
                {
                    CoroutineManagerPopupRecommandedSail.Instance.InvokePopupRecommandSail(false);
                }
            }
            else
            {
                if(sailMesureWanted != me.SailIdNoAuto && !SailControlManager.Instance.IsAutoSailActivated)
                {
                    if (CoroutineManagerPopupRecommandedSail.Instance)
                    {
                        CoroutineManagerPopupRecommandedSail.Instance.InvokePopupRecommandSail(false);
                    }
                }
                else
                {
                    if (CoroutineManagerPopupRecommandedSail.Instance)
                    {
                        CoroutineManagerPopupRecommandedSail.Instance.StopPopupRecommandSail();
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Deactivates the heading icon. HideHeadingValidation, run on pointer down, shows it again and
    /// hides the validated icon.
    /// </summary>
    public void ShowHeadingValidation()
    {
        if(m_iconHeading != null)
        {
            m_iconHeading.Deactivate();
        }
    }

    private void HideHeadingValidation()
    {
        if(m_iconHeadingValidated != null)
        {
            m_iconHeadingValidated.gameObject.SetActive(false);
        }

        if(m_iconHeading != null)
        {
            m_iconHeading.gameObject.SetActive(true);
        }
    }

    private void _OnHeadingControlUpdate(BoatAction boatAction)
    {
        if(_HeadingControlManager != null)
        {
            base.AngleDegrees = _HeadingControlManager.Heading;
            m_toggleAutoTwa.SetPhase((boatAction != null && boatAction.autoTwa != null && boatAction.autoTwa.Value) ? TogglePhase.Phase1 : TogglePhase.Idle);

            // The negative z matches the base cursor's convention, so the arrow turns clockwise as
            // the wind angle grows. For example, a wind angle of 45 gives z = -45.
            m_twdArrowEuler.z = -_HeadingControlManager.WindAngleDegrees;
            m_twdArrowTransform.localEulerAngles = m_twdArrowEuler;
        }
    }
}
