// Stand-in for MNPopup (the Mobile Native Popups dialog, which cannot run here): Show() puts an
// object "MNPopup" in the scene, with Text children "Title" and "Message", a Button per action
// (named by its title, its label in a Text child) and a "Dismiss" Button standing for the back
// key or a touch outside. The first click closes the popup and calls that button's listener.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class MNPopup
{
    readonly string m_title;
    readonly string m_message;
    readonly List<KeyValuePair<string, Action>> m_actions = new List<KeyValuePair<string, Action>>();
    Action m_onDismiss;
    bool m_closed;

    public MNPopup(string title, string message)
    {
        m_title = title;
        m_message = message;
    }

    public void AddAction(string title, Action callback) { m_actions.Add(new KeyValuePair<string, Action>(title, callback)); }
    public void AddDismissListener(Action callback) { m_onDismiss = callback; }

    public void Show()
    {
        var root = new GameObject("MNPopup");
        Object.DontDestroyOnLoad(root);
        AddText(root.transform, "Title", m_title);
        AddText(root.transform, "Message", m_message);
        foreach (KeyValuePair<string, Action> action in m_actions) { AddButton(root, action.Key, action.Value); }
        AddButton(root, "Dismiss", m_onDismiss);
    }

    static GameObject AddChild(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    static void AddText(Transform parent, string name, string text) { AddChild(parent, name).AddComponent<Text>().text = text; }

    void AddButton(GameObject root, string title, Action callback)
    {
        GameObject go = AddChild(root.transform, title);
        AddText(go.transform, "Text", title);
        go.AddComponent<Button>().onClick.AddListener(() =>
        {
            if (m_closed) { return; }
            m_closed = true;
            Object.Destroy(root);
            callback?.Invoke();
        });
    }
}
