/*
 * Controls one trajectory beacon: a coloured dot plus a popup showing day number, date and time.
 * Set supplies the data, colour and grid, and it must come before Show, which starts a fade-in and
 * an auto-hide countdown. Update advances the fade through the Alpha setter, calls Hide when the
 * countdown ends, and tilts the popup by its horizontal position while the map moves.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class TrajectoryBeacon : MonoBehaviour
{
    [SerializeField]
    private Color m_origTextColor, m_origBGColor;
    [Range(0,90)]
    [SerializeField]
    private float m_maxPopupZRotationAngle = 20;
    
    /// <summary>
    /// Counts down from m_autoHideTimeSeconds after Show; 0 means no countdown is running.
    /// </summary>
    private float m_remainingAutoHideSeconds;
    /// <summary>
    /// With the default fade speed of 10, a full fade takes 0.1 s.
    /// </summary>
    [SerializeField]
    private float m_fadeSpeed = 10f, m_autoHideTimeSeconds = 6f;
    [SerializeField]
    private TextMeshPro m_labelDay, m_labelDate, m_labelTime;

    [SerializeField]
    private SpriteRenderer m_popupBgRenderer;

    private MapDisplayGrid m_grid;


    [SerializeField]
    private GameObject m_popupContainer;
    [SerializeField]
    private SpriteRenderer m_dotRenderer;
    private bool m_isSet;
    private bool m_isShowing, m_isFading;
    private float m_alpha;

    /// <summary>
    /// Setting it clamps a copy of the value to 0..1 and activates the popup for any positive
    /// value. Reaching 1 while showing, or 0 while hiding, ends the fade, and 0 while hiding also
    /// deactivates the popup. The stored alpha is then applied to all three labels and the
    /// background.
    /// </summary>
    public float Alpha
    {
        get
        {
            return m_alpha;
        }
        set
        {
            float newAlpha = value;
            if(newAlpha < 0)
            {
                newAlpha = 0;
            }
            if(newAlpha > 1)
            {
                newAlpha = 1;
            }
            if (newAlpha > 0 && !m_popupContainer.activeSelf)
            {
                m_popupContainer.SetActive(true);
            }

            if (newAlpha == 1 && m_isShowing)
            {
                m_alpha = 1;
                m_isFading = false;
            }
            else if (newAlpha == 0 && !m_isShowing)
            {
                m_alpha = 0;
                m_isFading = false;
                m_popupContainer.SetActive(false);
            }
            else
            {
                m_alpha = value;
            }
            Color colAlpha = m_origTextColor;
            colAlpha.a = m_alpha;
            m_labelDay.color = colAlpha;
            m_labelDate.color = colAlpha;
            m_labelTime.color = colAlpha;
            colAlpha = m_origBGColor;
            colAlpha.a = m_alpha;
            m_popupBgRenderer.color = colAlpha;
        }
    }

    public Color Color
    {
        set
        {
            m_dotRenderer.color = value;
        }
    }

    /// <summary>
    /// The day label is filled only for DayNumber 1 or higher; date and time use the short patterns
    /// of the player's culture.
    /// </summary>
    public TrajectoryPoint Data
    {
        set 
        {
            Localizator locManager = Game.Instance.Localizator;
            m_labelDay.text = string.Empty;
            if(value.DayNumber >= 1)
            {
                m_labelDay.text = locManager.GetLoc("vro.app.general.Day") + ' ' + value.DayNumber.ToString();
            }
            CultureInfo ci = Game.Instance.Preferences.GetCulture();
            m_labelDate.text = value.Date.ToString("d", ci);
            m_labelTime.text = value.Date.ToString("t", ci);
            m_isSet = true;
        }
    }

    private void Awake()
    {
        m_alpha = float.NaN;
        Clear();
    }

    private void OnDisable()
    {
        m_alpha = float.NaN;
        Clear();
    }

    private void Update()
    {
        if (m_popupContainer.activeSelf)
        {
            // Rotation is recomputed only while the map moves, or on every frame when no grid has
            // been set.
            if(m_grid== null || m_grid.IsMapMoving)
            {
                _UpdatePopupRotation();
            }
        }

        if (m_remainingAutoHideSeconds > 0)
        {
            m_remainingAutoHideSeconds -= Time.deltaTime;
            // Hide starts the fade-out, and the early return skips fading for this frame.
            if(m_remainingAutoHideSeconds <= 0)
            {
                m_remainingAutoHideSeconds = 0;
                Hide();
                return;
            }
        }

        if (!m_isFading)
        {
            return;
        }

        float deltaAlphaDelta = m_fadeSpeed * Time.deltaTime;
        if (m_isShowing)
        {
            Alpha += deltaAlphaDelta;
        }
        else
        {
            Alpha -= deltaAlphaDelta;
        }
    }

    public void Set(TrajectoryPoint data, Color color, MapDisplayGrid grid)
    {
        m_grid = grid;
        Color = color;
        Data = data;
    }

    /// <summary>
    /// Returns false if the popup is already showing or no data has been set; the countdown
    /// restarts only on a successful call.
    /// </summary>
    public bool Show()
    {
        if (m_isShowing)
        {
            return false;
        }

        if (!m_isSet)
        {
            Debug.LogError("No data set"); 
            return false;
        }

        m_isShowing = true;
        m_isFading = true;
        m_remainingAutoHideSeconds = m_autoHideTimeSeconds;

        _UpdatePopupRotation();
        return true;
    }

    public bool Hide()
    {
        if (!m_isShowing)
        {
            return false;
        }

        
        m_isShowing = false;
        m_isFading = true;
        
        return true;
    }

    /// <summary>
    /// Setting Alpha to 0 with m_isShowing false hides the popup at once and stops any fade;
    /// m_isSet false makes Show refuse until Set runs again.
    /// </summary>
    public void Clear()
    {
        m_isShowing = false;
        m_isSet = false;
        Alpha = 0;
        m_labelDay.text = "-";
        m_labelDate.text = "-";
        m_labelTime.text = "-";
    }

    private void _UpdatePopupRotation()
    {
        Vector3 tmpPopupRot = m_popupContainer.transform.eulerAngles;
        float beaconWorldPosX = m_popupContainer.transform.position.x;

        // The x position is taken relative to half of MapDisplayGrid.Width and clamped to -1..1;
        // for example, x at a quarter of Width gives 0.5, which with the default 20 tilts the
        // popup 10 degrees.
        float rotMult = beaconWorldPosX / MapDisplayGrid.Width * 2;
        if(rotMult < -1)
        {
            rotMult = -1;
        }
        else if(rotMult > 1)
        {
            rotMult = 1;
        }

        tmpPopupRot.z = m_maxPopupZRotationAngle * rotMult;
        m_popupContainer.transform.eulerAngles = tmpPopupRot;
    }
}
