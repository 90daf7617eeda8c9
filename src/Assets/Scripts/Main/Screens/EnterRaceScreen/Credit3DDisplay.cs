using UnityEngine;

// The 3D credits coin shown over the race entry's gift credits; enabled while they are on screen
public class Credit3DDisplay : Singleton<Credit3DDisplay>
{
    [SerializeField] private GameObject m_coin = null;

    public bool IsEnabled
    {
        get { return m_coin != null && m_coin.activeSelf; }
        set
        {
            if (m_coin != null)
            {
                m_coin.SetActive(value);
            }
        }
    }
}
