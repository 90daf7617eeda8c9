/*
 * Button component that, when pressed, locks itself, shows an optional loading screen and asks the
 * game's state machine to switch to the configured state, passing any argument set beforehand.
 * Each frame it mirrors the current state's progress into an optional alpha image and slider.
 * Visibility depends on two flags, a regular one and an override one, and both must be true for
 * the object to show.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ChangeStateButton : MonoBehaviour
{
    [SerializeField]
    private string stateWanted;
    [SerializeField]
    private Image loadingAlphaImage;
    [SerializeField]
    private Slider loadingSlider;
    [SerializeField]
    private GameObject loadingScreen;
    [Header("Ads details")]
    [SerializeField]
    private GameObject adPopup;
    [SerializeField]
    private Button watchAdButton;

    private Button button;
    private object nextArg;
    private FSM fsm;
    private bool m_regularActive = true;
    private bool m_overrideActive = true;
    
    
    public bool IsActive
    {
        get
        {
            return m_overrideActive && m_regularActive;
        }
    }

    private void OnEnable()
    {
        button = GetComponent<Button>();

        // fsm stays null when no Game instance exists; Update then does nothing, and ChangeState
        // relies on it having been set here.
        if (Game.Instance != null)
        {
            fsm = Game.Instance.FSM;
        }
        
        if (adPopup != null)
        {
            adPopup.SetActive(false);            
        }
    }

    /// <summary>
    /// shouldOverride picks which flag is written; because the object shows only when both are
    /// true, an override of false keeps it hidden whatever regular calls do later.
    /// </summary>
    public void SetActive(bool value, bool shouldOverride = false)
    {
        if (!shouldOverride)
        {
            m_regularActive = value;
        }
        else
        {
            m_overrideActive = value;
        }

        if (gameObject != null)
        {
            gameObject.SetActive(m_overrideActive && m_regularActive);
        }
    }

    public void SetArgForNextState(object arg)
    {
        nextArg = arg;
    }

    public void OnButtonPressed()
    {
        // A null state name makes the press do nothing; the button stays interactable and no
        // loading screen appears.
        if (stateWanted != null)
        {
            button.interactable = false;

            if (loadingScreen != null)
            {
                loadingScreen.SetActive(true);
            }
            
            ChangeState();
        }
    }
    
    private void ChangeState()
    {
        fsm.ChangeState(stateWanted, nextArg, false);
    }
    
    private void Update()
    {
        if (fsm != null)
        {
            float progress = fsm.CurrState.StateProgress();
            // Only progress strictly between 0 and 1 counts as loading; for example 0.4 sets the
            // image alpha and the slider to 0.4 and keeps the button locked.
            if (progress > 0 && progress < 1)
            {
                if (loadingAlphaImage != null)
                {
                    loadingAlphaImage.color = new Color(1, 1, 1, progress);
                }

                if (loadingSlider != null)
                {
                    loadingSlider.value = progress;
                }
                
                button.interactable = false;
            }
            else
            {
                // Any other progress, including exactly 0 or 1, makes the button interactable
                // again every frame, so this also undoes the lock set on press once progress
                // leaves that range.
                button.interactable = true;
            }
        }
    }
}
