using System.Collections.Generic;
using UnityEngine;

public class IngameSettingsEventsManager : MonoBehaviour
{
    [SerializeField]
    private Transform m_eventsContentContainer = null;

    private List<IngameSettingsEventDisplayer> m_displayers = new List<IngameSettingsEventDisplayer>();

    private void OnDisable()
    {
        Clear();
    }

    private void OnEnable()
    {
        Init();
    }

    public void Clear()
    {
        foreach (IngameSettingsEventDisplayer displayer in m_displayers)
        {
            if (displayer.gameObject != null)
                displayer.gameObject.SetActive(false);
        }
    }

    public void Init()
    {
        Game game = Game.Instance;
        
        if (game == null)
            return;
    }
}
