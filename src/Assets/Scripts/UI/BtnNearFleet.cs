using UnityEngine;
using UnityEngine.UI;

public class BtnNearFleet : Singleton<BtnNearFleet>
{
    /// <summary>
    /// Toggle radar.
    /// </summary>
    protected ToggleScaleWithIcon m_toggleRadar;
    
    /// <summary>
    /// Should near fleet be available outside record races?
    /// </summary>
    [SerializeField]
    private bool m_shouldAllowInRecord = true;
        
    /// <summary>
    /// How often near fleet status should be refreshed (within the current state)?
    /// </summary>
    [SerializeField]
    private float m_refreshTimeS = 1.0f;

    /// <summary>
    /// Current time before update [s].
    /// </summary>
    private float m_currentTimeS;
    
    /// <summary>
    /// Is near fleet enabled.
    /// </summary>
    private bool m_isEnabled = true;
    
    /// <summary>
    /// Gets or set if near fleet is available?
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            return m_isEnabled;
        }
        set
        {
            m_isEnabled = value;
            UpdateVisibility();
        }
    }
    
    /// <summary>
    /// Gets the near fleet display state?
    /// </summary>
    public bool IsOn
    {
        get
        {
            return m_toggleRadar != null && m_toggleRadar.Phase > TogglePhase.Idle;
        }
        set
        {
            if (m_toggleRadar == null)
            {
                return;
            }
            
            if (value)
            {
                if (m_toggleRadar.Phase > TogglePhase.Idle)
                {
                    return;
                }
                
                m_toggleRadar.SetPhase(TogglePhase.Phase1);
            }
            else
            {
                if (m_toggleRadar.Phase != TogglePhase.Idle)
                {
                    m_toggleRadar.SetPhase(TogglePhase.Idle);
                }
            }
        }
    }
    
    /// <summary> Gets the stateInGame. </summary>
    private StateInGame stateInGame
    {
        get
        {
            if (Game.Instance.FSM.CurrState is StateInGame)
            {
                return Game.Instance.FSM.CurrState as StateInGame;
            }
            return null;
        }
    }
    
    /// <summary>
    /// Awake.
    /// </summary>
    protected override void OnAwake()
    {
        m_toggleRadar = GetComponentInChildren<ToggleScaleWithIcon>();
        if (m_toggleRadar != null)
        {
            m_toggleRadar.AddToggleEventListener(OnButtonClicked);
        }

        base.OnAwake();
    }

    /// <summary>
    /// Enable.
    /// </summary>
    private void OnEnable()
    {
        UpdateVisibility();
    }

    /// <summary> Update loop call every frame. </summary>
    private void Update()
    {
        if (((m_currentTimeS -= Time.deltaTime) > 0.0f))
        {
            return;
        }
        
        UpdateVisibility();
    }
    
    /// <summary> Updates the visibility. </summary>
    public void UpdateVisibility()
    {
        m_currentTimeS = Mathf.Min(m_currentTimeS + m_refreshTimeS, m_refreshTimeS);

        if (!m_shouldAllowInRecord)
        {            
            StateInGame state = Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null;
            m_toggleRadar.IsEnabled = (state != null && state.RaceInfos.raceType == RaceType.record && m_isEnabled);
            
        }
        else
        {
            m_toggleRadar.IsEnabled = m_isEnabled;
        }

        if (m_toggleRadar.IsEnabled)
        {
            PlayerMe playerMe = Game.Instance != null && Game.Instance.PlayerManager != null ? Game.Instance.PlayerManager.Me : null;
            if (playerMe == null || playerMe.State != StateInRace.racing)
            {
                m_toggleRadar.IsEnabled = false;
            }
        }
    }

    /// <summary> Handles the phase toggle event. </summary>
    protected void OnButtonClicked(TogglePhase phase)
    {
        if (stateInGame != null)
        {
            if (phase > TogglePhase.Idle)
            {
                stateInGame.GetNearFleet();
            }
            else
            {
                stateInGame.HideNearFleet();
            }
        }
    }
}
