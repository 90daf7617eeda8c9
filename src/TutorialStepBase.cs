/*
 * Gives the default lifecycle for a tutorial step: the step object's active state drives a display
 * object through OnEnable and OnDisable. Begin activates the step and waits out the display's
 * fade-in before raising IsRunning. End clears IsRunning, waits out any fade-out, then deactivates
 * the step. Next and Quit forward to the tutorial controller when one exists.
 */
using System.Collections;
using UnityEngine;

public class TutorialStepBase : MonoBehaviour
{
    [SerializeField] protected GameObject m_displayGameObject;

    public bool IsRunning { get; protected set; }

    void Awake()
    {
        if (m_displayGameObject != null)
            m_displayGameObject.SetActive(false);

        IsRunning = false;
    }

    protected virtual void OnEnable()
    {
        if (m_displayGameObject != null)
            m_displayGameObject.SetActive(true);
    }

    protected virtual void OnDisable()
    {
        if (m_displayGameObject != null)
            m_displayGameObject.SetActive(false);
    }

    public virtual IEnumerator Begin()
    {
        IsRunning = false;

        // Activating runs OnEnable, which shows the display object whose fade-in time is waited
        // for next.
        gameObject.SetActive(true);

        if (m_displayGameObject != null)
        {
            FadeInOnEnable fadeIn = m_displayGameObject.GetComponent<FadeInOnEnable>();
            if (fadeIn != null)
            {
                yield return new WaitForSeconds(fadeIn.TotalTimeS);
            }
        }

        IsRunning = true;
    }
    public virtual IEnumerator End()
    {
        IsRunning = false;

        // A step that is already inactive ends at once, with no fade wait.
        if (gameObject.activeSelf == false)
            yield break;

        if (m_displayGameObject != null && m_displayGameObject.activeSelf == true)
        {
            FadeOutToDeactivate fadeOut = m_displayGameObject.GetComponent<FadeOutToDeactivate>();
            if (fadeOut != null)
            {
                fadeOut.Deactivate();
                yield return new WaitForSeconds(fadeOut.TotalTimeS);
            }
        }

        gameObject.SetActive(false);
    }

    public void Next()
    {
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.Next();
        }
    }

    public void Quit()
    {
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.Quit();
        }
    }
}
