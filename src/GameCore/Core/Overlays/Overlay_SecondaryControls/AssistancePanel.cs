/*
 * Fills an assistance settings panel with localized texts: a contact button label, an intro
 * paragraph and up to three bulleted rules. Start points the contact button at the configured URL,
 * tags the panel as the assistance settings type and then builds the texts. RefreshTexts can be
 * called again later to rebuild them. When there is no local player or no localizer,
 * _OnRefreshTexts blanks all three text fields instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AssistancePanel : SettingsPanel
{
    [SerializeField]
    private BtnOpenLink m_btnContact = null;

    [SerializeField]
    private Text m_btnContactLabel = null;

    [SerializeField]
    private Text m_IntroContent = null;

    [SerializeField]
    private Text m_ExplanationContent = null;

    /// <summary>
    /// Inspector-editable contact address; Start copies it into the button's target before any
    /// click can use it.
    /// </summary>
    [SerializeField]
    private string m_urlContact = "http://www.support.example/faq.php?section=contact#contact";

    public void RefreshTexts()
    {
        PlayerMe playerMe = Game.Instance.PlayersManager.Me;

        if(playerMe == null)
        {
            _OnRefreshTexts(false);
            return;
        }

        Localizator localizator;

        if (Game.Instance == null || (localizator = Game.Instance.Localizator) == null)
        {
            _OnRefreshTexts(false);
            return;
        }

        // Suffix appended to every localization key below; as an empty string, the base keys are
        // looked up unchanged.
        string locoPlayerTypePart = string.Empty;

        m_btnContactLabel.text = localizator.GetLoc("vro.app.information.rulebutton" + locoPlayerTypePart, string.Empty);

        string introText = localizator.GetLoc("vro.app.information.rulesupport" + locoPlayerTypePart, string.Empty);
        // Line-break tags in the intro are removed, not turned into newlines; only the two
        // self-closing spellings are handled here, while the rules also drop "<br>".
        introText = introText.Replace("<br/>", string.Empty).Replace("<br />", string.Empty);

        string rule1 = localizator.GetLoc("vro.app.information.rule1" + locoPlayerTypePart, string.Empty);
        rule1 = rule1.Replace("<br/>", string.Empty).Replace("<br />", string.Empty).Replace("<br>", string.Empty).Trim();

        // A rule that is empty after trimming gets no bullet: "  <br>" becomes "" and stays empty,
        // while "Be fair" becomes "- Be fair".
        if (rule1.Length > 0)
            rule1 = "- " + rule1;

        string rule2 = localizator.GetLoc("vro.app.information.rule2" + locoPlayerTypePart, string.Empty);
        rule2 = rule2.Replace("<br/>", string.Empty).Replace("<br />",string.Empty).Replace("<br>", string.Empty).Trim();

        if (rule2.Length > 0)
            rule2 = "- " + rule2;

        string rule3 = localizator.GetLoc("vro.app.information.rule3" + locoPlayerTypePart, string.Empty);
        rule3 = rule3.Replace("<br/>", string.Empty).Replace("<br />", string.Empty).Replace("<br>", string.Empty).Trim();

        if (rule3.Length > 0)
            rule3 = "- " + rule3;

        m_IntroContent.text = introText;
        m_ExplanationContent.text = "\n" + rule1 + "\n\n" + rule2 + "\n\n" + rule3;

        _OnRefreshTexts(true);
    }

    void Start()
    {
        m_btnContact.targetUrl = m_urlContact;
        Type = Constants.InGameSettingsType.Assistance;
        RefreshTexts();
    }

    private void _OnRefreshTexts(bool success)
    {
        if (!success)
        {
            m_IntroContent.text = string.Empty;
            m_ExplanationContent.text = string.Empty;
            m_btnContactLabel.text = string.Empty;
            return;
        }
    }
}
