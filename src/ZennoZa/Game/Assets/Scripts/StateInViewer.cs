/*
 * Shows a single boat in the boat simulation scene, in one of two modes. An EnterRaceData argument
 * means race preparation; a PlayerViewerData argument means a boat viewer outside a race. Entry
 * picks the player and a weather source, then the chain runs through SetWeather, a boat polar
 * request, a scene change, _onSceneLoaded and finally OnBoatLoaded. OnBoatLoaded instantiates and
 * sets up the boat and the viewer controller. The state the viewer came from decides where
 * LeaveViewer returns.
 */
using UnityEngine;
using Controllers;
using Services.GameSparks;

public class StateInViewer : State
{
    public StateInViewer():base("StateInViewer") { }

    public EnterRaceData EnterRaceData
    {
        get { return m_enterRaceData; }
        set { m_enterRaceData = value; }
    }

    /// <summary>
    /// The getter yields null when there is no enter data. The setter writes into the existing
    /// m_enterRaceData.
    /// </summary>
    public override RaceLegInfos RaceInfos
    {
        get { return m_enterRaceData != null ? m_enterRaceData.RaceInfos : null; }
        set { m_enterRaceData.RaceInfos = value; }
    }

    public PlayerViewerData currentPlayer;
    public bool racePrep;

    public override void Begin(object arg = null)
    {
        if (Game.Instance != null)
        {
            Game.Instance.SetGlobalBlockerVisible(false);
        }

        if (!Singleton<DisconnectedScreen>.Instance.CheckNetwork())
        {
            return;
        }

        // Captured before branching, so LeaveViewer can choose between reloading a race and
        // returning to the lobby.
        prevState = Game.Instance.FSM.PrevState;

        if (arg != null)
        {
            // Race preparation uses default weather and makes no server request. Any other
            // argument type leaves the state idle.
            if(arg is EnterRaceData)
            {
                racePrep = true;
                m_enterRaceData = (EnterRaceData)arg;

                currentPlayer = new PlayerViewerData(m_enterRaceData.CurrentBoatState.boatState);

                DataWeather _weather = new DataWeather();
                _weather.FromDefault();

                Game.Instance.SceneController.FadeIn();
                SetWeather( _weather );
            }
            else if (arg is PlayerViewerData)
            {
                //not in race -> open boat viewer for boat editor

                var prev = Game.Instance.FSM.GetState<StateInGame>();
                if (prev != null) {
                    // Keeps StateInGame's race entry data, so LeaveViewer can reload that race.
                    m_enterRaceData = prev.EnterRaceData;
                }

                racePrep = false;
                currentPlayer = (PlayerViewerData)arg;
                Game.Instance.SceneController.FadeIn();
                // Weather is fetched for the player's coordinates. OnWeatherRetrieved either
                // continues the setup chain or leaves the viewer.
                Game.Instance.GameSparksManager.GetWeather(OnWeatherRetrieved, currentPlayer.coords.x, currentPlayer.coords.y);
            }
        }
    }

    public override void End()
    {
        Game.Instance.SceneController.SignalOnSceneLoaded -= _onSceneLoaded;
        base.End();
    }

    private void OnWeatherRetrieved(ResponseGetWeather response)
    {
        if (response != null && response.IsValid)
        {
            SetWeather(response.weather);
        }
        else
        {
            // A missing or invalid response ends the viewer rather than showing a boat without
            // weather.
            LeaveViewer();
        }
    }

    private DataWeather currentWeather;
    private EnterRaceData m_enterRaceData;
    private State prevState;

    private void SetWeather(DataWeather _weather)
    {
        currentWeather = _weather;

        Game.Instance.VPPDataManager.GetBoatPolar(OnGetBoatPolar, currentPlayer.polarId);
    }

    private void OnGetBoatPolar() {
        // Subscribed here and removed only in End, not inside the handler.
        Game.Instance.SceneController.SignalOnSceneLoaded += _onSceneLoaded;
        Game.Instance.SceneController.ChangeScene("boatSimulation", false);
    }

    public void LeaveViewer() {
        if (prevState is StateInGame) {
            // Viewer was opened from a prep course state, go back to it => reload race
            Game.Instance.FSM.ChangeState("StateInGameLoading", m_enterRaceData);
        } else {
            Game.Instance.FSM.ChangeState("StateInLobby");
        }
    }

    private void _onSceneLoaded(string scene)
    {
        if(scene != "BoatSimulation")
        {
            return;
        }

        Game.Instance.BundleManager.LoadGameObject(currentPlayer.assetBundle, currentPlayer.boatName, OnBoatLoaded);

        // Later checks override earlier ones, so snowy beats rainy and rainy beats cloudy. For
        // example, cloudy plus rainy gives 2, all three give 3, and none gives 0.
        currentPlayer.weather = 0;
        if (currentWeather.IsCloudy)
            currentPlayer.weather = 1;
        if (currentWeather.IsRainy)
            currentPlayer.weather = 2;
        if (currentWeather.IsSnowy)
            currentPlayer.weather = 3;

        Fleet _fleet = GameObject.FindObjectOfType<Fleet>();
        // The fleet is set up only outside race preparation.
        if (_fleet != null && !racePrep)
        {
            _fleet.Setup(currentPlayer);
        }
    }

    private void OnBoatLoaded(GameObject prefab)
	{
		GameObject _boat = GameObject.Instantiate (prefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);

		//SetupBoat
        TextureContainer _textureContainer = _boat.GetComponentInChildren<TextureContainer> ();
        GeoController _geoController = GameObject.FindObjectOfType<GeoController> ();

		BoatSkin _skin;
		_skin = new BoatSkin ();
		_skin.FromDefault (currentPlayer.skin_id);
		// Only the player's own boat gets its stealth setting applied with the texture.
		if (currentPlayer.isMe)
			_textureContainer.ApplyTexture (_skin.TextureHD, currentPlayer.stealth, null);
		else
			_textureContainer.ApplyTexture (_skin.TextureHD);

		Helper.SceneIndex _sceneIndex = GameObject.FindObjectOfType<Helper.SceneIndex>();
		_sceneIndex.SetupScene (_boat);

		_geoController.ReceivePlayerData (currentPlayer);
		_geoController.RefreshBoatAnimationData (true);

        ViewerUserController controller = GameObject.FindObjectOfType<ViewerUserController>();
        // In race preparation the viewer controller is hidden and the prep popup is opened.
        // Otherwise the controller is shown and initialised with the player and the stored
        // weather.
        Helper.SceneIndex.cameraSystem.inPrepCourse = racePrep;
        if (racePrep)
        {
            if(controller != null)
                controller.gameObject.SetActive(false);
            Singleton<ViewerPopupManager>.Instance.TryOpenPopupByTag("PopupPrepRace");
        }
        else
        {
            controller.gameObject.SetActive(true);
            controller.Init(currentPlayer, currentWeather);
        }

		Game.Instance.SceneController.FadeOut();

        if (Singleton<ReconnectionManager>.Instance != null)
        {
            Singleton<ReconnectionManager>.Instance.ProcessPushedPurchase();
        }
	}
}
