/*
 * Runs the step where the player turns the compass to the heading of an offset checkpoint. Begin
 * swaps the small heading panel for the large one, computes the target, and places a hollow cursor
 * at it before or after the display fade-in. Update colours the large panel by how far the compass
 * is from the target and snaps it within a tolerance. Once it matches and stays released for a
 * delay, Update locks the compass, swaps the panels back and requests the next step.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepHeading1 : TutorialStepBase
{
    [SerializeField] private int m_checkpointTargetIndex;
    [SerializeField] private float m_checkpointTargetYOffset = 10.0f;
    [SerializeField] private float m_validationDelayS = 1.0f;

    [SerializeField] private Color m_colorCloseToTarget;
    [SerializeField] private Color m_colorFarFromTarget;
    /// <summary>
    /// Angle distance at which the panel reaches the far colour; larger distances keep that colour
    /// because Color.Lerp clamps its factor.
    /// </summary>
    [SerializeField] [Range(1, 180)] private float m_maxAngleDist = 90.0f;

    [SerializeField] private Text m_labelTarget;
    [SerializeField] private Transform m_hollowCursorTransform;

    [SerializeField] [Range(0, 360)] private float m_angleToleranceDegrees = 2.0f;

    [SerializeField] private Image m_infoHeadingBigBackgroundImage;
    [SerializeField] private GameObject m_infoHeadingContainer;
    [SerializeField] private GameObject m_infoHeadingBigContainer;
    [SerializeField] private Bump m_bumpHeading;

    [SerializeField] private bool m_shouldActivateHollowArrowBeforeFade = true;

    /// <summary>
    /// Lies between −90 and 270, since it is 90 minus a rounded angle in [−180, 180].
    /// </summary>
    private int m_targetHeading;
    /// <summary>
    /// Reset to m_validationDelayS on every off-target frame and counted down only while on target
    /// and not pressed.
    /// </summary>
    private float m_remainingValidationTimeS;

    // unity

    protected override void OnEnable()
    {
        base.OnEnable();

        if (TutorialCompassController.Instance == null)
            return;

        // Drops listeners left on the compass, such as the one TutorialStepHeading0 adds, before
        // this step makes it interactable.
        TutorialCompassController.Instance.OnDown.RemoveAllListeners();
        TutorialCompassController.Instance.IsInteractable = true;
    }

    // TutorialStep implementation

    public override IEnumerator Begin()
    {
        IsRunning = false;

        gameObject.SetActive(true);

        m_bumpHeading.IsEnabled = false;

        m_infoHeadingBigBackgroundImage.color = m_colorFarFromTarget;

        FadeInOnEnable fadeIn = m_infoHeadingBigContainer.GetComponent<FadeInOnEnable>();
        if (fadeIn != null)
        {
            fadeIn.DelayS = 0.0f;
        }
        if (m_infoHeadingContainer.activeSelf)
        {
            FadeOutToDeactivate fadeOut = m_infoHeadingContainer.GetComponent<FadeOutToDeactivate>();
            if (fadeOut != null)
            {
                fadeOut.Deactivate();
            }
            else
            {
                m_infoHeadingContainer.SetActive(false);
            }
        }
        if (m_infoHeadingBigContainer.activeSelf == false)
        {
            m_infoHeadingBigContainer.SetActive(true);
        }

        // compute target heading
        Vector3 targetPos = TutorialCheckpoints.Instance.GetPosition(m_checkpointTargetIndex);
        targetPos.y += m_checkpointTargetYOffset;
        Vector3 boatPos = TutorialBoat.Instance.Position;
        // Same conversion as in TutorialStepHeading0: a target straight above the boat gives 90 −
        // 90 = 0, one straight to its right gives 90.
        m_targetHeading = 90 - Mathf.RoundToInt(Mathf.Atan2(targetPos.y - boatPos.y, targetPos.x - boatPos.x) * Mathf.Rad2Deg);

        // position valid hollow arrow in advance
        if (m_shouldActivateHollowArrowBeforeFade)
        {
            // Rotating by 360 − heading turns the cursor clockwise by the heading; 45 becomes a z
            // angle of 315.
            m_hollowCursorTransform.localEulerAngles = new Vector3(0, 0, 360 - m_targetHeading);
            m_hollowCursorTransform.gameObject.SetActive(true);
        }

        // wait until fade if any
        if (m_displayGameObject != null)
        {
            fadeIn = m_displayGameObject.GetComponent<FadeInOnEnable>();
            if (fadeIn != null)
            {
                yield return new WaitForSeconds(fadeIn.TotalTimeS);
            }
        }

        // position valid hollow arrow after fade
        if (m_shouldActivateHollowArrowBeforeFade == false)
        {
            m_hollowCursorTransform.localEulerAngles = new Vector3(0, 0, 360 - m_targetHeading);
            m_hollowCursorTransform.gameObject.SetActive(true);
        }

        // update input label
        Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;
        m_labelTarget.text = string.Format(localizator ? localizator.GetLoc("vro.app.tutorial.TutoScriptHeading", "Set to {0}°") : "Set to {0}°", m_targetHeading);

        IsRunning = true;
    }

    void Update()
    {
        if (IsRunning == false)
            return;

        // Rounding to whole degrees lets the reading be compared exactly with the integer target.
        float heading = Mathf.RoundToInt(TutorialCompassController.Instance.AngleDegrees);
        // Within tolerance the reading counts as exact: target 45 with tolerance 2 and a reading
        // of 47 gives |45 − 47| = 2, so it is treated as 45.
        if (heading != m_targetHeading && Mathf.Abs(m_targetHeading - heading) <= m_angleToleranceDegrees)
        {
            heading = m_targetHeading;
        }

        // heading is incorrect
        if (heading != m_targetHeading)
        {
            // see tutorial correct cursor
            if (m_hollowCursorTransform.gameObject.activeSelf == false)
                m_hollowCursorTransform.gameObject.SetActive(true);

            // update feedback anim
            float dist = m_targetHeading - heading + 180;
            while (dist >= 360) dist -= 360;
            while (dist < 0) dist += 360;
            // With the wrap above, folds the signed difference into a distance of 0 to 180: target
            // 10 and heading 350 give −160, wrapped to 200, shifted to 20.
            dist -= 180;
            if (dist < -180) dist += 360;
            if (dist < 0) dist = -dist;

            // reset validation
            m_remainingValidationTimeS = m_validationDelayS;

            // Distance 0 gives the close colour and m_maxAngleDist or more the far colour; with
            // the default 90, a 45-degree miss sits halfway.
            m_infoHeadingBigBackgroundImage.color = Color.Lerp(m_colorCloseToTarget, m_colorFarFromTarget, dist / m_maxAngleDist);
        }

        // check heading validated
        else
        {
            // Runs when the target is reached while the cursor is still shown, so the feedback
            // switches once per arrival.
            if (m_hollowCursorTransform.gameObject.activeSelf == true)
            {
                m_hollowCursorTransform.gameObject.SetActive(false);
                m_infoHeadingBigBackgroundImage.color = m_colorCloseToTarget;
                m_bumpHeading.IsEnabled = true;
            }

            // make sure heading is snapped and won't move any longer
            TutorialCompassController.Instance.AngleDegrees = m_targetHeading;

            // wait until se released mouse before disabling compass controller and going to next step
            if (TutorialCompassController.Instance.IsDown == false)
            {
                // wait a bit then disable input controller
                m_remainingValidationTimeS -= Time.deltaTime;
                // With the default 1 s delay the step ends about a second after release; leaving
                // the target in between restarts the count.
                if (m_remainingValidationTimeS < 0.0f)
                {
                    // stop
                    TutorialCompassController.Instance.IsEnabled = false;
                    m_remainingValidationTimeS = 0.0f;
                    IsRunning = false;

                    // replace dynamic heading
                    FadeInOnEnable fadeIn = m_infoHeadingContainer.GetComponent<FadeInOnEnable>();
                    fadeIn.DelayS = 0.0f;
                    m_infoHeadingContainer.SetActive(true);
                    FadeOutToDeactivate fadeOut = m_infoHeadingBigContainer.GetComponent<FadeOutToDeactivate>();
                    if (fadeOut != null)
                    {
                        // The callback given to the fade-out resets the large panel to the far
                        // colour.
                        fadeOut.Deactivate(() => { m_infoHeadingBigBackgroundImage.color = m_colorFarFromTarget; }
                        );
                    }
                    else
                    {
                        m_infoHeadingBigContainer.SetActive(false);
                    }

                    // next tuto step
                    if (TutorialController.Instance != null)
                        TutorialController.Instance.Next();
                }
            }
        }
    }
}
