/*
 * A floating popup for one boat on the map, showing its name and its distance to the local player.
 * Init must run first: it stores the BoatDisplay and name and unlocks LateUpdate and Show. Show
 * and Hide only set the showing and fading flags, and LateUpdate then steps Alpha each frame. The
 * Alpha setter clamps the value, stops fading at full or zero and switches the container on or
 * off. While the popup is visible, LateUpdate also counts down an auto-hide timer and tilts the
 * popup by its horizontal position.
 */
using TMPro;
using UnityEngine;

public class GhostBeacon : MonoBehaviour
{
    // Data
    private bool               m_isInit   = false;
    private BoatDisplay        m_boatDisplay;
    [SerializeField] private Color m_origTextColor;
    [SerializeField] private Color m_origBGColor;
    /// <summary>
    /// Seconds left before LateUpdate calls Hide; Show resets it to m_autoHideTimeSeconds.
    /// </summary>
    private float              m_remainingAutoHideSeconds;

    // Scene Object references
    [SerializeField] private TextMeshPro nameLabel;
    [SerializeField] private TextMeshPro distanceLabel;
    [SerializeField] private GameObject  m_popupContainer;
    [SerializeField] private SpriteRenderer m_popupBgRenderer;

    // Fading
    private bool  m_isShowing;
    private bool  m_isFading;
    private float m_alpha;
    /// <summary>
    /// Alpha units per second; at 10 a full fade takes about 0.1 s.
    /// </summary>
    [SerializeField] private float m_fadeSpeed = 10.0f;
    [SerializeField] private float m_autoHideTimeSeconds = 6.0f;

    // Rotation
    [SerializeField] [Range(0f, 90f)] private float m_maxPopupZRotationAngle = 20.0f;


    public float Alpha
    {
        get => m_alpha;
        set
        {
            float alpha = value;
            // Clamps to the 0..1 range before the fade state is decided.
            if (alpha < 0.0f)
                alpha = 0.0f;

            if (alpha > 1.0f)
                alpha = 1.0f;

            // if alpha is above 0, the popup must have been disabled, so we will reactivate it
            if (alpha > 0f && m_popupContainer.activeSelf == false)
            {
                m_popupContainer.SetActive(true);
            }

            // A fade ends only when the limit matches the direction: full while showing, zero
            // while hiding, and zero while hiding also turns the container off.
            if (alpha == 1.0f && m_isShowing)
            {
                m_alpha = 1.0f;
                m_isFading = false;
            }
            else if (alpha == 0.0f && m_isShowing == false)
            {
                m_alpha = 0.0f;
                m_isFading = false;
                m_popupContainer.SetActive(false);
            }
            else
            {
                m_alpha = value;
            }

            // Text and background keep their serialized base colours and take only the new alpha.
            Color alphaColorText = m_origTextColor;
            alphaColorText.a = m_alpha;
            nameLabel.color = alphaColorText;
            distanceLabel.color = alphaColorText;
            
            Color alphaColorBg = m_origBGColor;
            alphaColorBg.a = m_alpha;
            m_popupBgRenderer.color = alphaColorBg;
        }
    }
    
    // Awake / OnDisable //--------------------------------------------------
    private void Awake()
    {
        m_alpha = float.NaN; // This makes sure that we set the Alpha.
        m_isShowing = false;
        Alpha = 0.0f; // Start hidden
    }

    private void OnDisable()
    {
        m_alpha = float.NaN; // This makes sure that we set the Alpha.
        m_isShowing = false;
        Alpha = 0.0f; // Start hidden
    }

    // Update //--------------------------------------------------
    private void LateUpdate()
    {
        // Nothing runs until Init has supplied the BoatDisplay.
        if (m_isInit == false)
            return;
        
        if (m_popupContainer.activeSelf)
        {
            // maintain no rotation from the default.
            transform.rotation = Quaternion.identity;

            // Auto-hide after some time
            if (m_remainingAutoHideSeconds > 0.0f)
            {
                // Counts down only while the container is active; reaching zero starts the fade
                // out and skips the rest of the frame.
                m_remainingAutoHideSeconds -= Time.deltaTime;
                if (m_remainingAutoHideSeconds <= 0.0f)
                {
                    m_remainingAutoHideSeconds = 0.0f;
                    Hide();
                    return;
                }
            }

            // Rotate the popup based on screen offset
            Vector3 popupRotation = m_popupContainer.transform.eulerAngles;
            float posX            = m_popupContainer.transform.position.x;
            // Maps x to a tilt ratio: with Width 10 and x 2.5 the ratio is 0.5, and a 20° maximum
            // gives 10°; larger offsets clamp to ±1.
            float posRatio        = (posX / MapDisplayGrid.Width) * 2.0f;

            if (posRatio < -1.0f) posRatio = -1.0f;
            else if (posRatio > 1.0f) posRatio = 1.0f;

            popupRotation.z         = m_maxPopupZRotationAngle * posRatio;
            m_popupContainer.transform.eulerAngles = popupRotation;
        }
        // make sure we always display in sync with boat displays would
        m_popupContainer.SetActive(m_boatDisplay.ModelContainer.activeSelf);

        // Fading
        if (m_isFading == false)
            return;

        // The fade step scales with frame time; the Alpha setter clamps it and ends the fade at
        // the limit.
        float fadeDelta = m_fadeSpeed * Time.deltaTime;
        if (m_isShowing)
        {
            Alpha += fadeDelta;
        }
        else
        {
            Alpha -= fadeDelta;
        }
    }
    
    // Set Up //--------------------------------------------------
    public void Init(BoatDisplay boatDisplay, string name)
    {
        this.m_boatDisplay = boatDisplay;
        nameLabel.text     = name;
        m_isInit           = true;
    }
    
    // Popup Show/Hide //--------------------------------------------------
    public bool Show()
    {
        // Calling Show while already showing hides the popup and returns false, so Show works as a
        // toggle.
        if (m_isShowing)
        {
            Hide();
            return false;
        }

        if (m_isInit == false)
        {
            Debug.LogError("No data set");
            return false;
        }

        m_isShowing                = true;
        m_isFading                 = true;
        // Each Show restarts the auto-hide countdown.
        m_remainingAutoHideSeconds = m_autoHideTimeSeconds;

        Game game           = Game.Instance;
        PlayerPreferences p = game == null ? null : game.Preferences;
        // Metric is used only when Game and its Preferences exist and IsUsingMetric is true;
        // otherwise the distance stays in miles.
        bool isMetric       = p is { IsUsingMetric: true };
        
        float distance = SailUtils.GetDistOrthoMiles(m_boatDisplay.Player.Coords, Game.Instance.PlayersManager.Me.Coords);
        if (isMetric)
        {
            // Scales the mile distance by 1.852 to give kilometres.
            distance *= 1.852f;
        }
        
        // The unit text comes from localisation, with Km or miles as the fallback.
        distanceLabel.text = $"{VRStringUtils.FloatToString(distance,1, 1)} {(isMetric ? Game.Instance.Localizator.GetLoc("vro.app.general.DistKm", "Km") : Game.Instance.Localizator.GetLoc("vro.app.general.DistMille", "miles"))}";
        
        return true;
    }

    public bool Hide()
    {
        // Returns false when already hidden; otherwise it only flags a fade out, which LateUpdate
        // carries out.
        if (m_isShowing == false)
        {
            return false;
        }

        m_isShowing = false;
        m_isFading  = true;
        return true;
    }
}
