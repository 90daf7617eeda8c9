/*
 * Shows one race leg as an event entry with a title, a leg name and an image, and on Access logs
 * the player into that race through the state machine. Assigning RaceInfos copies four fields and
 * refreshes the labels and image. Disabling clears the image and zeroes the copied race id, so
 * Access refuses until a new leg is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameSettingsEventDisplayer : MonoBehaviour
{
    public IngameSettingsEventDisplayerImage EventImage = null;

    [SerializeField]
    private Text m_labelTitle = null;

    [SerializeField]
    private Text m_labelInfos = null;

    private RaceLegInfos m_raceInfos = new RaceLegInfos();

    public RaceLegInfos RaceInfos
    {
        get
        {
            return m_raceInfos;
        }

        set
        {
            // a copy of the leg shown, its own: Clear() zeroes the race id it holds, which must not be the race list's leg
            m_raceInfos = new RaceLegInfos();
            if (value != null)
            {
                m_raceInfos.raceId = value.raceId;
                m_raceInfos.legNum = value.legNum;
                m_raceInfos.raceName = value.raceName;
                m_raceInfos.legName = value.legName;
            }
            m_labelTitle.text = m_raceInfos.raceName;
            m_labelInfos.text = m_raceInfos.legName;
            // A race id of zero or less means no leg, so the image is given null.
            EventImage.OnImageURL(m_raceInfos.raceId > 0 ? m_raceInfos.RaceImageUrl : null);
        }
    }

    private void OnDisable()
    {
        Clear();
    }

    public void Clear()
    {
        EventImage.Clear();
        m_raceInfos.raceId = 0;
    }

    public void Access()
    {
		if(m_raceInfos.raceId <= 0)
		{
			Debug.LogError("No proper race infos passed (race id is "+ m_raceInfos.raceId +")");
            return;
		}

        Game.Instance.FSM.ChangeState("StateLoginIn", m_raceInfos);
    }
}
