using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-race messages list: pushes a message per action type, removes them once handled
/// </summary>
public class ActionMessages : Singleton<ActionMessages>
{
    [SerializeField] private ActionMessage m_messagePrefab;
    [SerializeField] private Transform m_container;

    private List<ActionMessage> m_messages = new List<ActionMessage>();

    public void PushActionType(string actionType, ActionMessage.Type type)
    {
        Push(ActionTypes.GetLocalizedMessage(actionType), type, actionType);
    }

    public void Push(string text, ActionMessage.Type type, string actionType)
    {
        if (m_messagePrefab == null)
            return;
        ActionMessage message = Instantiate(m_messagePrefab, m_container != null ? m_container : transform);
        message.gameObject.SetActive(true);
        message.Set(text, type, actionType);
        m_messages.Add(message);
    }

    public bool ContainsActionType(string actionType)
    {
        return m_messages.Exists(m => m != null && m.ActionType == actionType);
    }

    public void RemoveActionTypes(params string[] actionTypes)
    {
        for (int i = m_messages.Count - 1; i >= 0; i--)
        {
            ActionMessage message = m_messages[i];
            if (message != null && System.Array.IndexOf(actionTypes, message.ActionType) < 0)
                continue;
            if (message != null)
                Destroy(message.gameObject);
            m_messages.RemoveAt(i);
        }
    }
}
