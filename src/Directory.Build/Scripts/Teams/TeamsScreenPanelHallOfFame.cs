/*
 * Hall of fame panel: Show waits one frame, activates the panel, then reports success through the
 * optional callback; Reset does nothing.
 */
using System;
using System.Collections;

[Serializable]
public class TeamsScreenPanelHallOfFame : TeamScreenPanel
{
    // [TeamScreenPanel]
    public override void Reset() { }
    public override IEnumerator Show(Action<bool> callback = null)
    {
        yield return null;
                                        gameObject.SetActive(true);
                                        if (callback != null) callback(true);
    }
}
