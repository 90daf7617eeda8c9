/*
 * Drives the race-preparation popup, which switches between an options overview, a single-option
 * detail page and a skin page. _Setup builds the option displays and fills the title and credits,
 * and then RefreshCurrentPage shows the page stored in currentPage. Each Display method sets
 * currentPage, toggles the containers, moves the scene camera and updates the boat model or polar
 * display. Race and boat data are read through the StateInViewer taken from the game's state
 * machine. RacePrepValidate ends preparation on the server and moves to the loading state once the
 * response is valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupPrepRace : OverlayPopupBase
{
    private enum PrepRacePage
    {
        init,
        options,
        singleOption,
        skins
    }

    private PrepRacePage currentPage;

    [SerializeField]
    Text boatTitle;

    [SerializeField]
    GameObject optionsContainer;
    [SerializeField]
    GameObject singleOptionContainer;
    [SerializeField]
    GameObject skinContainer;
    [SerializeField]
    ButtonScaleOnMouse racePrepValidationButton;

    [SerializeField]
    CreditAmountDisplay globalCreditsDisplay;
    [SerializeField]
    List<GameObject> fullpackContainer;

    [SerializeField]
    ButtonScaleOnMouse skinButton;
    [SerializeField]
    GameObject skinButtonContainer;
    [SerializeField]
    Text skinName;

    [SerializeField]
    BoatSkinManager boatSkinManager;

    [SerializeField]
    GameObject optionTemplate;
    private List<RacePrepOption> optionsDisplay;

    [SerializeField]
    private List<Transform> optionContainer;

    [SerializeField]
    private RacePrepOption singleOptionDisplay;

    private PolarDisplayer polarDisplayer;

    private StateInViewer stateInViewer;

    /// <summary>
    /// Set on the first validation that finds no option bought, so the fullpack popup is offered
    /// only once per popup instance and later presses carry on.
    /// </summary>
    private bool showedFullpackOnce;

    private Services.GameSparks.ResponseGetBoatState _CurrentBoatState
    {
        get { return _RaceData.CurrentBoatState; }
    }

    [HideInInspector]
    public BoatOptionType currentOptionDisplayed;

    private EnterRaceData _RaceData
    {
        get
        {
            return _State != null ? _State.EnterRaceData : null;
        }
    }

    /// <summary>
    /// Looked up lazily from the current FSM state and cached once found. While the current state
    /// is not a StateInViewer it stays null and the lookup runs again on the next access. Once
    /// cached, it is not refreshed if the FSM later moves to another state.
    /// </summary>
    private StateInViewer _State
    {
        get
        {
            if (stateInViewer == null)
            {
                Game game = Game.Instance;
                FSM fsm = game != null ? game.FSM : null;
                stateInViewer = fsm != null ? fsm.CurrState as StateInViewer : null;
            }

            return stateInViewer;
        }
    }

    protected override IEnumerator _Setup(object data = null)
    {
        yield return new WaitForSeconds(0.5f);
        polarDisplayer = FindObjectOfType<PolarDisplayer>();
        polarDisplayer.Init();
        currentPage = PrepRacePage.init;

        // Entry 0 is the template itself, and each later container gets a clone, so the list has
        // as many entries as optionContainer. DisplayOptionsContainer reads indices 0 to 6, so it
        // needs at least seven containers: with seven, the template plus six clones give indices 0
        // to 6.
        optionsDisplay = new List<RacePrepOption>();
        optionsDisplay.Add(optionTemplate.GetComponent<RacePrepOption>());

        boatTitle.text = _CurrentBoatState.boatState.boat.name;

        for (int i = 1; i < optionContainer.Count; i++)
        {
            optionsDisplay.Add(Instantiate(optionTemplate, optionContainer[i]).GetComponent<RacePrepOption>());
        }

        // Draws the balance without animation, and RefreshCurrentPage shows the options page
        // because currentPage is still init.
        OnCreditsUpdated(false);

        yield return base._Setup(data);
    }

    public void OnCreditsUpdated(bool animate = true)
    {
        globalCreditsDisplay.Setup(_CurrentBoatState.balance.Total, false, animate);

        RefreshCurrentPage();
    }

    /// <summary>
    /// The fullpack offers show only while the boat is not fully optioned, and the skin button is
    /// enabled only for an unlocked boat. The page in currentPage is then redrawn, with init and
    /// options both giving the options page.
    /// </summary>
    public void RefreshCurrentPage()
    {
        DisplayFullpackContainer(!_RaceData.CurrentBoatState.boatState.IsFullOption());

        skinButton.IsEnabled = !_RaceData.CurrentBoatState.boatState.boat.locked;

        skinName.text = _RaceData.CurrentBoatState.boatState.boat.skinName;

        if (currentPage == PrepRacePage.options || currentPage == PrepRacePage.init)
            DisplayOptionsContainer();
        else if (currentPage == PrepRacePage.singleOption)
            DisplaySingleOptionContainer(currentOptionDisplayed);
        else
            DisplaySkinContainer();
    }

    void DisplayFullpackContainer(bool display)
    {
        for (int i = 0; i < fullpackContainer.Count; i++)
            fullpackContainer[i].SetActive(display);
    }

    public void DisplayFullpackPopup()
    {
        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupBuyFullpack");
    }

    public void DisplayOptionsContainer()
    {
        Helper.SceneIndex.boat.GetComponent<ShipOptions>().SetOptions(_CurrentBoatState.boatState);
        Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.TPS);

        currentPage = PrepRacePage.options;
        singleOptionContainer.SetActive(false);
        skinContainer.SetActive(false);
        optionsContainer.SetActive(true);
        skinButtonContainer.SetActive(true);
        polarDisplayer.DisplaySimple(_CurrentBoatState.boatState.options);

        // Fixed mapping from display index to option type. The extra true argument for winch,
        // light and reach is passed on to RacePrepOption.Init.
        optionsDisplay[0].Init(this, BoatOptionType.radio, _CurrentBoatState, true);
        optionsDisplay[1].Init(this, BoatOptionType.winch, _CurrentBoatState, true, true);
        optionsDisplay[2].Init(this, BoatOptionType.foil, _CurrentBoatState, true);
        optionsDisplay[3].Init(this, BoatOptionType.light, _CurrentBoatState, true, true);
        optionsDisplay[4].Init(this, BoatOptionType.heavy, _CurrentBoatState, true);
        optionsDisplay[5].Init(this, BoatOptionType.reach, _CurrentBoatState, true, true);
        optionsDisplay[6].Init(this, BoatOptionType.hull, _CurrentBoatState, true);
    }

    /// <summary>
    /// justBought is only passed on to the polar display. The camera moves to the first-person
    /// target of the chosen option, hull maps to the polish view, and any other value falls back to
    /// the third-person view.
    /// </summary>
    public void DisplaySingleOptionContainer(BoatOptionType _option, bool justBought = false)
    {
        currentOptionDisplayed = _option;

        currentPage = PrepRacePage.singleOption;
        singleOptionContainer.SetActive(true);
        skinContainer.SetActive(false);
        optionsContainer.SetActive(false);
        skinButtonContainer.SetActive(true);
        singleOptionDisplay.Init(this, currentOptionDisplayed, _CurrentBoatState);

        Helper.SceneIndex.boat.GetComponent<ShipOptions>().SetOptions(_CurrentBoatState.boatState, _option);

        polarDisplayer.DisplayWithOption(_CurrentBoatState.boatState.options, _option, justBought);

        if (_option == BoatOptionType.radio)
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.FPS_Radio);
        }
        else if (_option == BoatOptionType.winch)
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.FPS_Winch);
        }
        else if (_option == BoatOptionType.foil)
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.FPS_Foil);
        }
        else if (_option == BoatOptionType.light)
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.FPS_Light);
        }
        else if (_option == BoatOptionType.heavy)
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.FPS_Heavy);
        }
        else if (_option == BoatOptionType.reach)
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.FPS_Reach);
        }
        else if (_option == BoatOptionType.hull)
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.FPS_Polish);
        }
        else
        {
            Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.TPS);
        }
    }

    public void DisplaySkinContainer()
    {
        currentPage = PrepRacePage.skins;
        singleOptionContainer.SetActive(false);
        skinContainer.SetActive(true);
        optionsContainer.SetActive(false);
        skinButtonContainer.SetActive(false);
        Helper.SceneIndex.cameraSystem.SetCamera(CameraTargets.Type.TPS);

        boatSkinManager.Init(this, _CurrentBoatState);
    }


    /// <summary>
    /// RacePrepButton.openOneTime is cleared on every call, even when the method then returns
    /// early.
    /// </summary>
    public void RacePrepValidate()
    {
        RacePrepButton.openOneTime = false;

        var boatState = _RaceData.CurrentBoatState;

        // Nothing happens without a boat state, or when the race id is zero or less.
        if (boatState == null || _RaceData.RaceInfos.raceId <= 0)
        {
            return;
        }

        // The first press with no option bought opens the fullpack popup instead of validating. A
        // second press skips it because showedFullpackOnce is now set.
        if (boatState.boatState.NumOptionBought == 0 && !showedFullpackOnce)
        {
            showedFullpackOnce = true;
            DisplayFullpackPopup();
        }
        else
        {
            // A boat already past preparation skips the server call and goes straight to loading
            // with the race data.
            if (boatState.boatState.state > StateInRace.preparation)
            {
                Game.Instance.FSM.ChangeState("StateInGameLoading", _RaceData);
            }
            else
            {
                if (boatState.boatState != null && boatState.boatState.NumOptionBought > 0)
                {
                    Game.Instance.AnalyticsManager.RacePrep(boatState.boatState);
                }

                // Only a boat exactly in preparation ends the leg on the server. The button stays
                // disabled until the callback so the request cannot be sent twice, and earlier
                // states do nothing more.
                if (boatState.boatState.state == StateInRace.preparation)
                {
                    racePrepValidationButton.IsEnabled = false;
                    Game.Instance.GameSparksManager.EndLegPrep(OnRacePrepValidated, _RaceData.RaceInfos.raceId, _RaceData.RaceInfos.legNum);
                }
            }
        }
    }

    /// <summary>
    /// On a valid response the race data is attached and the response itself goes to the loading
    /// state. Otherwise the validation button is re-enabled so the player can try again.
    /// </summary>
    private void OnRacePrepValidated(Services.GameSparks.ResponseEndLegPrep response)
    {
        if (response != null && response.IsValid)
        {
            response.raceData = _RaceData;

            Debug.LogFormat("OnRacePrepValidated : {0}".ColorTo("7a92ffff"), response.ToString());

            Game.Instance.FSM.ChangeState("StateInGameLoading", response);
        }
        else
        {
            racePrepValidationButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Clears any reconnection data and then steps back: from the skin or single-option page to the
    /// options page, and from the options page out of the viewer.
    /// </summary>
    public void OnClickBackButton()
    {
        if (Singleton<ReconnectionManager>.Instance != null)
        {
            Singleton<ReconnectionManager>.Instance.Clear();
        }

        if (currentPage == PrepRacePage.skins || currentPage == PrepRacePage.singleOption)
        {
            DisplayOptionsContainer();
        }
        else
        {
            (Game.Instance.FSM.CurrState as StateInViewer).LeaveViewer();
        }
    }
}
