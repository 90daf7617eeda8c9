/*
 * Switches a set of registered buttons between normal and reduced behaviour. In reduced mode, each
 * button in the ReducedModeButtonsCollection singleton is faded to half opacity, and its clicks
 * are redirected to an information popup. The mode is applied when CurrentMode is set, when
 * Refresh is called, and on every scene-loaded signal once Start's coroutine has subscribed;
 * OnDestroy unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ReducedModeManager : MonoBehaviour
{

    public enum Mode
    {
        Normal,
        Reduced
    }

    Mode m_mode;
    /// <summary>
    /// Setting the mode reapplies it to the buttons only when a scene controller exists and its
    /// current scene name is not empty.
    /// </summary>
    public Mode CurrentMode
    {
        get
        {
            return m_mode;
        }

        set
        {
            m_mode = value;
            Refresh();
        }
    }

    public bool IsInReducedMode
    {
        get
        {
            return m_mode == Mode.Reduced;
        }
    }

    void Start()
    {
        StartCoroutine(_Init());
    }

    void OnDestroy()
    {

        Game game = Game.Instance;
        SceneControllerVRO sceneController = game != null ? game.SceneController : null;
        if (sceneController != null)
        {
            sceneController.SignalOnSceneLoaded -= _OnSceneLoaded;
        }
    }

    public void Refresh()
    {

        Game game = Game.Instance;
        SceneControllerVRO sceneController = game != null ? game.SceneController : null;

        if (sceneController != null)
        {
            _OnSceneLoaded(sceneController.CurrSceneName);
        }
    }

    public void ShowInfoPopup()
    {

        PopupInfoParams p = new PopupInfoParams(PopupInfoOptionButtons.OKOnly,
                                                    "vro.app.information.reducedModeInfoTitle", //"Warning",
                                                    "Warning",
                                                    "vro.app.information.reducedModeInfoContentMain", //"Due to a great amount of players, some functionalities have been temporarily deactivated.",
                                                    "Due to a great amount of players, some functionalities have been temporarily deactivated.",
                                                    true,
                                                    "vro.app.information.reducedModeInfoContentSub", //"Thank you for your comprehension.",
                                                    "Thank you for your comprehension.",
                                                    null
                                                );

        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", p);
    }

    /// <summary>
    /// True only for a non-null button listed in the collection; false when the collection or its
    /// list is missing.
    /// </summary>
    public bool HandlesButton(ButtonScaleOnMouse button)
    {

        if (button == null)
        {
            return false;
        }

        ReducedModeButtonsCollection collection = Singleton<ReducedModeButtonsCollection>.Instance;
        List<ButtonScaleOnMouse>  buttons = collection != null ? collection.Buttons : null;
        if (buttons == null)
        {
            return false;
        }

        return buttons.Contains(button);
    }

    IEnumerator _Init()
    {

        Game game = Game.Instance;
        // The lambda reassigns game on each check and waits until both the game and its scene
        // controller exist.
        yield return new WaitUntil( () => (game = Game.Instance) != null && game.SceneController != null);

        if (game == null)
        {
            yield break;
        }
        
        SceneControllerVRO sceneController = game.SceneController;

        if (sceneController == null)
            yield break;

        // Removing the handler before adding it keeps a single subscription, and the direct call
        // applies the mode to the scene already loaded.
        sceneController.SignalOnSceneLoaded -= _OnSceneLoaded;
        sceneController.SignalOnSceneLoaded += _OnSceneLoaded;

        _OnSceneLoaded(sceneController.CurrSceneName);
    }


    /// <summary>
    /// The scene name is used only to ignore null or empty names; any other name applies the
    /// current mode to every registered button.
    /// </summary>
    void _OnSceneLoaded(string sceneName)
    {

        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }
        
        int i;

        bool isReducedMode = m_mode == Mode.Reduced;
        ReducedModeButtonsCollection collection = Singleton<ReducedModeButtonsCollection>.Instance;
        List<ButtonScaleOnMouse>  buttons = collection != null ? collection.Buttons : null;
        int numButtons = buttons?.Count ?? 0;

        for (i=0; i<numButtons; i++)
        {        
            _SetReducedMode(isReducedMode, buttons[i]);
        }
    }

    public void _SetReducedMode(bool isReducedMode, ButtonScaleOnMouse button)
    {

        if (button == null)
        {
            return;
        }

        // Override listeners are cleared first, so repeated calls do not stack the reduced-mode
        // click handler.
        button.RemoveAllOverrideClickListeners();

        CanvasGroup cg = button.GetComponent<CanvasGroup>();
        if (cg)
        {
            cg.alpha = isReducedMode ? 0.5f : 1f;
        }

        if (isReducedMode)
        {
            button.AddOverrideClickListener(_OnReducedModeButtonClick);
        }
        else
        {
            // Assigning IsEnabled its own value runs the property's setter with the button's
            // current state once the override is removed.
            button.IsEnabled = button.IsEnabled;
        }

    }

    void _OnReducedModeButtonClick()
    {
        ShowInfoPopup();
    }

}
