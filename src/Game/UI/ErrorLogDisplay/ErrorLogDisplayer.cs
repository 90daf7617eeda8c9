/*
 * A singleton that persists across scene loads and shows one message at a time in a label that
 * fades out. ShowGameMessage accepts only action types listed in filteredMessages and takes their
 * colour from it. ShowTag localizes a tag, and both end in Show, which restarts the container and
 * scales the fade delay. Hide either switches the container off at once or starts the fade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ErrorLogDisplayer : Singleton<ErrorLogDisplayer> {
    [SerializeField]
    private Text m_label;
    [SerializeField]
    private FadeOutToDeactivate m_fadeOut;
    [SerializeField]
    private GameObject m_container;
    [SerializeField]
    private Color m_defaultTextColor;

    private float m_defaultDelayS;
    private string currentActionType;
    private Dictionary<string, Color> filteredMessages;

    public ErrorLogDisplayer() {
        m_defaultTextColor = Color.white;
        // NaN marks the delay as not yet read. The first Show copies the fade component's delay
        // here, so each multiplier scales the original value. Example: 3s with multiplier 2 gives
        // 6s, and a later multiplier of 1 gives 3s again.
        m_defaultDelayS = float.NaN;
        
        filteredMessages = new Dictionary<string, Color> {
            { "raceInfoProblemAground", Color.red },
            { "raceInfoProblemBadSail", Color.red },
            { "RankingProgress", Color.white },
            { "WaypointsUpdated", Color.white },
            { "WaypointsValidated", Color.white },
            { "ProgUpdated", Color.white },
            { "ProgValidated", Color.white },
        };
    }

    protected override void OnAwake() {
        base.OnAwake();
        DontDestroyOnLoad(this);
        // Starts hidden at once, without a fade.
        Hide(true);

    }

    public void ShowGameMessage(string message, string actionType, float fadeDelayMultiplicator = 1f) {
        // Empty or unlisted action types are dropped without any effect, and currentActionType is
        // left unchanged.
        if (string.IsNullOrEmpty(actionType) || !filteredMessages.ContainsKey(actionType)) {
            return;
        }

        Show(message, filteredMessages[actionType], fadeDelayMultiplicator);
        currentActionType = actionType;
    }    

    public void ShowTag(string tag, string defaultText = null, Color? textColor = null, float fadeDelayMultiplicator = 1f) {
        // Uses defaultText when the tag is empty or no localizator is available.
        var message = ((!string.IsNullOrEmpty(tag) && Game.Instance != null && Game.Instance.Localizator != null) ? Game.Instance.Localizator.GetLoc(tag, defaultText) : defaultText);
        Show(message, textColor, fadeDelayMultiplicator);
    }

    public void Show(string text, Color? textColor = null, float fadeDelayMultiplicator = 1f) {
        // If the same text is already visible, nothing happens and its fade is not restarted.
        if (m_container.gameObject.activeInHierarchy && m_label.text == text) {
            return;
        }

        if (float.IsNaN(m_defaultDelayS)) {
            m_defaultDelayS = m_fadeOut.DelayS;
        }
        m_fadeOut.DelayS = m_defaultDelayS * fadeDelayMultiplicator;


        // Turning the container off and on restarts it for the new message.
        m_container.SetActive(false);
        m_label.text = text;
        m_label.color = (textColor.HasValue ? textColor.Value : m_defaultTextColor);
        m_container.SetActive(true);
        // Hands the container to the fade component, which uses the delay set above.
        Hide(false);
    }

    public void HideType(string actionType) {
        // Only hides if the most recent ShowGameMessage used this type. Show and ShowTag do not
        // change currentActionType.
        if (currentActionType == actionType) {
            Hide(true);
            return;
        }
    }
    public void Hide(bool shouldForce) {
        if (shouldForce) {
            m_container.SetActive(false);
        } else {
            m_fadeOut.Deactivate();
        }
    }
}
