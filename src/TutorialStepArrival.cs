/*
 * Runs the tutorial step that waits for the player to open the menu. After the display fade-in, it
 * shows a grey background and a first arrow and enables the menu button until the popup reports
 * open. It then swaps to the second arrow, fades the background, disables the button and forces
 * the menu open. End restores the menu background button once the base fade-out is done.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepArrival : TutorialStepBase
{
    [SerializeField] private GameObject m_bakgroundGameObject;
    [SerializeField] private FadeOutToDeactivate m_fadeOutBackground;

    [SerializeField] private ButtonScaleOnMouse m_buttonMenu;
    [SerializeField] private TutorialPopup m_menu;
    [SerializeField] private GameObject m_arrow1;
    [SerializeField] private GameObject m_arrow2WebGL;
    [SerializeField] private GameObject m_arrow2Mobile;

    [SerializeField] private Button m_btnMenuBackground;


    // unity

    void Awake()
    {
        m_bakgroundGameObject.SetActive(false);
    }

    // TutorialStep implementation

    public override IEnumerator Begin()
    {
        m_bakgroundGameObject.SetActive(false);
        m_arrow1.SetActive(false);
        m_arrow2WebGL.SetActive(false);
        m_arrow2Mobile.SetActive(false);
        m_btnMenuBackground.enabled = false;

        IsRunning = false;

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

        // If the menu is already open, the prompt and the wait are skipped and the step goes
        // straight to the arrow swap.
        if (m_menu.IsOpen == false)
        {
            // display stuff
            m_bakgroundGameObject.SetActive(true);
            m_arrow1.SetActive(true);

            // enable mouse
            m_buttonMenu.IsEnabled = true;

            // wait until player taps menu icon
            yield return new WaitUntil(() => { return m_menu.IsOpen; });
        }

        // close arrow 1
        FadeOutToDeactivate fadeOut = m_arrow1.GetComponent<FadeOutToDeactivate>();
        // Fades the arrow out when it has a fade component, otherwise hides it at once.
        if (fadeOut != null)
        {
            fadeOut.Deactivate();
        }
        else
        {
            m_arrow1.SetActive(false);
        }

        // open arrow 2
        m_arrow2Mobile.SetActive(true);

        // kill grey background
        m_fadeOutBackground.Deactivate();

        // disable mouse
        m_buttonMenu.IsEnabled = false;

        // show menu automatically
        m_menu.Show();
    }

    /// <summary>
    /// Waits for the base fade-out and deactivation before re-enabling the background button that
    /// Begin disabled.
    /// </summary>
    public override IEnumerator End()
    {
        // parent will do default stuff
        yield return base.End();

        // re enable menu
        m_btnMenuBackground.enabled = true;
    }
}
