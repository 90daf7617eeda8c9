using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Specific element in slide P 3 of the tuto, used to display the boat mood.
/// </summary>
[RequireComponent(typeof(FadeUI))]
public class TutoBoatMood : MonoBehaviour 
{
    //------------------------------------------------------------------------//
    // INTERNAL																  //
    //------------------------------------------------------------------------//
    private RectTransform m_transform;
    private RectTransform _Transform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = gameObject.GetComponent<RectTransform>();
            }
            return m_transform;
        }
    }

    [SerializeField] private Bump m_bump;
    private Bump _Bump
    {
        get
        {
            if (m_bump == null)
            {
                m_bump = gameObject.GetComponent<Bump>();
            }
            return m_bump;
        }
    }

    [SerializeField] private FadeUI m_fade;
    private FadeUI _Fade
    {
        get
        {
            if (m_fade == null)
            {
                m_fade = gameObject.GetComponent<FadeUI>();
            }
            return m_fade;
        }
    }

    //------------------------------------------------------------------------//
    // CALLBACKS															  //
    //------------------------------------------------------------------------//
    private void Update()
    {
        // Keep the mood upright whatever the boat rotation
        _Transform.eulerAngles = Vector3.zero;
    }

    //------------------------------------------------------------------------//
    // PUBLIC METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Start displaying the mood.
    /// </summary>
    public void Play()
    {
        // Start bumping
        if (_Bump != null)
        {
            _Bump.IsEnabled = true;
        }

        // Fade In
        _Fade.Play(false);
    }

    /// <summary>
    /// Stop displaying the mood.
    /// </summary>
    public void Stop()
    {
        // Stop bumping
        if(_Bump != null)
        {
            _Bump.IsEnabled = false;
        }

        // Fade out
        _Fade.Stop();
    }
}
