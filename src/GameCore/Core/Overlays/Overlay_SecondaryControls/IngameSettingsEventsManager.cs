/*
 * Lists the race-list legs as event entries in a container, reusing displayers already under it
 * and cloning the first one for any extra legs. Enabling requests a race list refresh; disabling
 * hides every tracked displayer.
 */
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
        // the events: the races of the race list, one displayer each
        game.RaceListManager.Refresh(_OnRacesListed);
    }

    private void _OnRacesListed(bool success)
    {
        // The handler detaches itself from the list's refresh event before it uses the result.
        Game.Instance.RaceListManager.OnRacesListRefresh -= _OnRacesListed;
        List<RaceLegInfos> legs = success ? Game.Instance.RaceListManager.Legs : new List<RaceLegInfos>();
        // Inactive children are included, so entries hidden by Clear are reused. With three
        // children and five legs, two clones of the first are added. At least one displayer must
        // exist whenever a leg is listed.
        m_displayers = new List<IngameSettingsEventDisplayer>(m_eventsContentContainer.GetComponentsInChildren<IngameSettingsEventDisplayer>(true));
        for (int i = 0; i < legs.Count; i++)
        {
            if (i >= m_displayers.Count)
                m_displayers.Add(Instantiate(m_displayers[0], m_eventsContentContainer));
            m_displayers[i].gameObject.SetActive(true);
            m_displayers[i].RaceInfos = legs[i];
        }
    }
}
