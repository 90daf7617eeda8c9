using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One message card of the chat (player's, other's, team, system, race invite): its kind is set on the prefab,
/// its text, sender, time and background by the chat popup. An invite card's button enters the invited race.
/// </summary>
public class SocialMessageBox : MonoBehaviour
{
    [SerializeField]
    private Text m_textLabel;

    [SerializeField]
    private Text m_nameLabel;

    [SerializeField]
    private Text m_timeLabel;

    [SerializeField]
    private Image m_background;

    [SerializeField]
    private Color m_playerNameColor = Color.white;

    [SerializeField]
    private Color m_otherNameColor = Color.white;

    [HeaderAttribute("Kind of card")]
    [SerializeField]
    private bool m_isOther;

    [SerializeField]
    private bool m_isSystem;

    [SerializeField]
    private bool m_isInvite;

    [HeaderAttribute("Race invite")]
    [SerializeField]
    private ButtonScaleOnMouse m_inviteButton;

    private int m_inviteRaceId;
    private int m_inviteLegNum;

    public bool IsOther()
    {
        return m_isOther;
    }

    public bool IsSystem()
    {
        return m_isSystem;
    }

    public bool IsInvite()
    {
        return m_isInvite;
    }

    public void SetTextChatTalk(string text)
    {
        if (m_textLabel != null)
        {
            m_textLabel.text = text;
        }
    }

    public void SetNameChatTalk(string name)
    {
        if (m_nameLabel != null)
        {
            m_nameLabel.text = name;
        }
    }

    public void SetTimeChatTalk(string time)
    {
        if (m_timeLabel != null)
        {
            m_timeLabel.text = time;
        }
    }

    public void SetColorNameToOther(bool isOther)
    {
        if (m_nameLabel != null)
        {
            m_nameLabel.color = isOther ? m_otherNameColor : m_playerNameColor;
        }
    }

    public void SetBgPresence(bool isPresent)
    {
        if (m_background != null)
        {
            m_background.enabled = isPresent;
        }
    }

    public void SetInvite(int raceId, int legNum)
    {
        m_inviteRaceId = raceId;
        m_inviteLegNum = legNum;
    }

    #region MonoBehaviour
    void OnEnable()
    {
        if (m_inviteButton != null)
        {
            m_inviteButton.AddClickListener(_EnterInvitedRace);
        }
    }

    void OnDisable()
    {
        if (m_inviteButton != null)
        {
            m_inviteButton.RemoveClickListener(_EnterInvitedRace);
        }
    }
    #endregion

    #region private
    private void _EnterInvitedRace()
    {
        if (m_inviteRaceId <= 0 || Game.Instance == null || Game.Instance.RaceListManager == null)
        {
            return;
        }

        RaceLegInfos raceInfos = Game.Instance.RaceListManager.GetLegInfos(m_inviteRaceId, m_inviteLegNum);
        if (raceInfos != null)
        {
            StateInLobby.OnRaceLaunched(raceInfos);
        }
    }
    #endregion
}
