using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One in-race information message (action done, warning, problem, good news)
/// </summary>
public class ActionMessage : MonoBehaviour
{
    public enum Type
    {
        Regular,
        Warning,
        ProblemError,
        GoodNews,
    }

    [SerializeField] private Text m_label;

    public Type MessageType { get; private set; }
    public string ActionType { get; private set; }

    public void Set(string text, Type type, string actionType)
    {
        MessageType = type;
        ActionType = actionType;
        if (m_label != null)
            m_label.text = text;
    }
}
