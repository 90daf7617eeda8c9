/*
 * At start-up, computes the compass heading from the boat to an offset checkpoint, writes it into
 * a localized title and sets the compass to a starting angle. It replaces the compass's OnDown
 * listeners with one that, on each press, shows a hollow cursor at the target heading and resets
 * the large heading panel's colour. The same listener swaps the small heading panel for the large
 * one and plays the end animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepHeading0 : TutorialStepBase
{
    [SerializeField] private MoveUIElementTo m_endAnim;

    [SerializeField] private GameObject m_hollowCursor;

    [SerializeField] private int m_checkpointTargetIndex;
    [SerializeField] private float m_checkpointTargetYOffset = 10.0f;

    [SerializeField] private Text m_labelTitle;

    [SerializeField] private Color m_colorInfoHeadingDefault;
    [SerializeField] private Image m_infoHeadingBigBackgroundImage;
    [SerializeField] private GameObject m_infoHeadingContainer;
    [SerializeField] private GameObject m_infoHeadingBigContainer;
    [SerializeField] private int m_startHeading = 135;

    // unity

    IEnumerator Start()
    {
        m_hollowCursor.SetActive(false);

        // The checkpoint singleton may not exist yet, so the coroutine checks for it each frame.
        yield return new WaitUntil(() => {
            return TutorialCheckpoints.Instance != null; });

        // compute target and boat headings
        Vector3 targetPos = TutorialCheckpoints.Instance.GetPosition(m_checkpointTargetIndex);
        targetPos.y += m_checkpointTargetYOffset;
        Vector3 boatPos = TutorialBoat.Instance.Position;
        // Turns the counter-clockwise angle from the x axis into a clockwise heading from the y
        // axis: a target at (+10, +10) from the boat gives 45, one at (0, −10) gives 90 − (−90) =
        // 180.
        float targetHeading = 90 - Mathf.RoundToInt(Mathf.Atan2(targetPos.y - boatPos.y, targetPos.x - boatPos.x) * Mathf.Rad2Deg);

        // update info heading
        m_labelTitle.text = string.Format(Game.Instance != null && Game.Instance.Localizator != null ? Game.Instance.Localizator.GetLoc("vro.app.tutorial.Tuto2Heading2", "Set your heading to {0}°") : "Set your heading to {0}°", VRStringUtils.FloatToString(targetHeading));

        // setup input texts and events
        if (TutorialCompassController.Instance != null)
        {
            TutorialCompassController.Instance.AngleDegrees = m_startHeading;
            // Clearing first leaves this listener as the only one.
            TutorialCompassController.Instance.OnDown.RemoveAllListeners();
            // The listener captures targetHeading as computed here in Start, so later boat moves
            // do not change the cursor angle it sets.
            TutorialCompassController.Instance.OnDown.AddListener(() =>
                {
                    // update visual feedbacks
                    m_hollowCursor.transform.localEulerAngles = new Vector3(0, 0, 360 - targetHeading);
                    m_hollowCursor.SetActive(true);
                    m_infoHeadingBigBackgroundImage.color = m_colorInfoHeadingDefault;

                    // replace dynamic heading
                    FadeInOnEnable fadeIn = m_infoHeadingBigContainer.GetComponent<FadeInOnEnable>();
                    if (fadeIn != null)
                    {
                        // A zero delay makes the large panel fade in without waiting.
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

                    // play end anim
                    m_endAnim.enabled = true;
                    // Play is called directly only when the animation does not start on its own.
                    if (m_endAnim.IsAutoPlay == false)
                    {
                        m_endAnim.Play();
                    }
                }
            );
        }
    }
}
