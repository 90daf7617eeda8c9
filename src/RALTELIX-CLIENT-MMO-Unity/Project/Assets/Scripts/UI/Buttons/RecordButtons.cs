/*
 * Shows the start/stop buttons for record-race attempts and runs their request flow.
 * RefreshStartStopButtons picks one container layout from the leg status and the player's boat
 * state, and wires the click listeners. A click sets m_currentCommand and usually opens a
 * confirmation popup. A confirmed choice sends a GameSparksManager request. The start path
 * continues through StartRecordAttempt, its response, a GetBoatState call and _OnGetBoatState,
 * while the stop path ends in _OnStopRecordAttemptResponse. Every path, confirmed or cancelled,
 * finishes in _OnStartStopChoiceDone, which re-enables the buttons and lowers the global blocker
 * raised by IsBusy. A separate part shows fullpack promotion buttons with a countdown driven by
 * the boat state's early-bird timer.
 */
using System;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// Handles displaying of buttons to start / stop record attempts
public class RecordButtons : Singleton<RecordButtons>
{
	/// <summary>
	/// Hex color strings passed to ColorTo to tint log messages by kind: errors, state decisions
	/// and cancellations.
	/// </summary>
	private const string ErrorColor  = "ff4000ff";
	private const string InitColor   = "7a92ffff";
	private const string CancelColor = "ffce00ff";


	#region Debug and references.

	// Helper
	[Header("References")]
	[SerializeField] private MapDisplayGrid    m_grid;


	// Start / stop

	[Header("Start/Stop")]
	[SerializeField] private ButtonScaleOnMouse m_buttonStart     = null;
	/// <summary>
	/// Both the stop button and its copy in the overlay menu resolve to Command.Stop in
	/// _OnButtonClick.
	/// </summary>
	[SerializeField] private ButtonScaleOnMouse m_buttonStop      = null;
	/// <summary>
	/// Shown and hidden through m_buttonStopMenuContainer, which always follows the stop container.
	/// </summary>
	[SerializeField] private ButtonScaleOnMouse m_buttonStopMenu = null;

	/// <summary>
	/// Each refresh path in this class sets all five containers, so a single layout is visible at a
	/// time: pre-start, race-not-started, start, or stop plus the menu.
	/// </summary>
	[SerializeField] private GameObject m_preStartContainer                  = null;
	[SerializeField] private GameObject m_preStartRaceNotStartedContainer    = null;
	[SerializeField] private GameObject m_startContainer                     = null;
	[SerializeField] private GameObject m_stopContainer                      = null;
	[SerializeField] private GameObject m_buttonStopMenuContainer            = null;
	[SerializeField] private Text       m_buttonStopMenuLabel                = null;
    /// <summary>
    /// Read only in OnAwake to set the stop button's own active state; later code toggles only its
    /// container.
    /// </summary>
    [SerializeField] private bool       m_canShowStopButtonInGame;

	// Fullpack promotion

	[Header("Fullpack promotion")]
	[SerializeField] private ButtonScaleOnMouse[] m_fullpackButtons;
	/// <summary>
	/// Indexed in parallel with m_fullpackButtons, so it must have at least as many entries or the
	/// loops over the buttons go out of range.
	/// </summary>
	[SerializeField] private Text[]				  m_fullpackTimeLabels;
	/// <summary>
	/// When false, RefreshFullpackButtons always takes the hide branch.
	/// </summary>
	[SerializeField] private bool                 m_canDisplayFullpackPromo;

	#endregion
	// -----------------------------------------------

	private Command m_currentCommand;
	/// <summary>
	/// Backing field for IsBusy; _Reset writes it directly to avoid the setter's early return.
	/// </summary>
	private bool    m_isBusy;
	

	/// CONSTRUCTOR

	public RecordButtons()
	{
	}

	/// <summary>
	/// True while a start/stop request is in flight. The setter acts only on a real change, so
	/// repeated sets don't toggle the blocker twice. When Game.Instance is null the flag still
	/// changes, but the blocker is left untouched.
	/// </summary>
	private bool IsBusy
	{
		get => m_isBusy;
		set
		{
			if( m_isBusy == value )
			{
				return;
			}
			
			m_isBusy = value;
			
			Game game = Game.Instance;
			if( game == null )
			{
				return;
			}

			if( value )
			{
				game.SetGlobalBlockerVisible( true );
			}
			else
			{
				game.SetGlobalBlockerVisible( false );
			}
		}
	}

	/// <summary>
	/// Listeners and the refresh event are removed before being added, so a repeated awake cannot
	/// register the same handler twice. The fullpack buttons start hidden until
	/// RefreshFullpackButtons decides.
	/// </summary>
	protected override void OnAwake()
	{
		// Created here so RefreshFullpackButtons, which can run on any boat-state refresh, always
		// has a counter.
		m_fullpackTimeCounter = gameObject.GetOrAddComponent<TimeCounter>();

		for( int i = 0,  l = m_fullpackButtons.Length; i < l; ++i )
		{
			m_fullpackButtons[i].RemoveAllClickListeners();
			m_fullpackTimeLabels[i].text = "00d 00h 00s";
			
			m_fullpackButtons[i].AddClickListener( _OnFullpackButtonClick );
			m_fullpackButtons[i].gameObject.SetActive( false );
		}
		
		RefreshManager.OnBoatStateRefreshed -= RefreshFullpackButtons;
		RefreshManager.OnBoatStateRefreshed += RefreshFullpackButtons;

		// Applied once; the start/stop containers are toggled later by the refresh methods.
		m_buttonStop.gameObject.SetActive( m_canShowStopButtonInGame );

		// UpdateLoca re-applies the stop labels once localized strings arrive; the handler is
		// removed in OnDestroy.
		Localizator.OnLocalizationLoaded += UpdateLoca;
	}
	
	
	/// <summary>
	/// _Reset with its defaults clears the command, lowers the blocker and hides every container.
	/// The static events are unsubscribed so they don't keep calling a destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		_Reset();

		for( int i = 0, l = m_fullpackButtons.Length; i < l; ++i )
		{
			m_fullpackButtons[i].RemoveAllClickListeners();
			m_fullpackTimeLabels[i].text = "00d 00h 00s";
			
			m_fullpackButtons[i].gameObject.SetActive( false );
		}
		
		RefreshManager.OnBoatStateRefreshed -= RefreshFullpackButtons;
		Localizator.OnLocalizationLoaded    -= UpdateLoca;
	}
	
	#region INIT

	/// <summary>
	/// Refresh start/stop buttons' displays.
	/// </summary>
	/// <returns>False if anything failed (wrong state/race type/status, can't reach player's state/prediction, etc..), true otherwise.</returns>
	public bool RefreshStartStopButtons( bool shouldRefreshPrediction = true )
	{
		// Listeners are cleared but containers stay as they are. Each successful branch below sets
		// every container itself, and listeners are added back only on the start/stop branch, so
		// handlers never stack across refreshes.
		_Reset( null, false );
		
		Game game = Game.Instance;
		FSM fsm    = game?.FSM;
		// CurrState must be the in-game state; this method does nothing in other FSM states.
		StateInGame state = fsm?.CurrState as StateInGame;
		if( state == null )
		{
			Debug.LogError($"[Record buttons] Could not init the record button because no proper in-game fsm state could be found".ColorTo(ErrorColor));
			return false;
		}

		// Non-record races, ended legs and the error exits below all return false and leave the
		// containers as they were, because _Reset was told not to deactivate them.
		if( state.RaceInfos.raceType != RaceType.record )
		{
			Debug.Log($"[Record buttons] Hid records buttons as the race is NOT a record".ColorTo(InitColor));
			return false;
		}

		if( state.RaceInfos.status == LegStatus.ended )
		{
			Debug.Log($"[Record buttons] Hid records buttons as the race has ended".ColorTo(InitColor));
			return false;
		}

		PlayerMe player = game.PlayersManager?.Me;
		DataBoatState boatState;
		// boatState is assigned inside the condition only when player is non-null; the
		// short-circuit keeps the later uses definitely assigned.
		if( player == null || (boatState = player.BoatState) == null )
		{
			Debug.LogError($"[Record buttons] Could not init the record button because no proper player or boat state could be found".ColorTo(ErrorColor));
			return false;
		}

		if( boatState.record == null )
		{
			Debug.LogError($"[Record buttons] Could not init the record button because no proper record data could be found in the player's boat state".ColorTo(ErrorColor));
			return false;
		}

		// If player is still in prep => display pre-start button
		if( boatState.state < StateInRace.waiting )
		{
			// StateInRace values ordered before waiting count as preparation. Only the pre-start
			// container shows, and with no listeners and command None, no attempt can be sent.
			Debug.Log($"[Record buttons] Player is still in prep, displaying simple pre-start buttons".ColorTo(InitColor));
			m_currentCommand = Command.None;
			
			m_preStartContainer.SetActive              ( true  );
			m_preStartRaceNotStartedContainer.SetActive( false );
			
			m_startContainer.SetActive                 ( false );
			m_stopContainer.SetActive                  ( false );
			m_buttonStopMenuContainer.SetActive        ( false );
			
			return true;
		}
		
		/// Refresh prediction even if not started yet to display last location when player is arrived
		PredictionManager prediction = shouldRefreshPrediction ? game?.PredictionManager : null;
		// Reached only past preparation and only when the caller asks; a false argument skips the
		// prediction refresh entirely.
		if( prediction != null )
		{
			prediction.IsStarted = true;
			prediction.IsActive = true;
			prediction.Show( true );
		}
		
		// If race is not started => display pre-start message
		if( state.RaceInfos.status < LegStatus.started )
		{
			// The player is past preparation but the leg status is still before started, so only
			// the race-not-started container appears.
			Debug.Log($"[Record buttons] Race is not started, displaying modification pre-start button".ColorTo(InitColor));
			m_currentCommand = Command.None;
			
			m_preStartContainer.SetActive                 ( false );
			m_preStartRaceNotStartedContainer.SetActive   ( true  );
			
			m_startContainer.SetActive                    ( false );
			m_stopContainer.SetActive                     ( false );
			m_buttonStopMenuContainer.SetActive           ( false );
			
			return true;
		}
		

		// Player waiting => display start button
		m_buttonStart     .IsEnabled = true;
		// Re-enabled here because _OnButtonClick disables them during a request.
		m_buttonStop      .IsEnabled = true;

		// One handler serves all three buttons; _OnButtonClick tells them apart by reference
		// comparison.
		m_buttonStart .AddClickListener( _OnButtonClick );
		m_buttonStop .AddClickListener( _OnButtonClick );
		m_buttonStopMenu.AddClickListener( _OnButtonClick );

		// Update "Stop Attempt" button label
		var key = boatState.state == StateInRace.arrived
			? "raltelix.app.information.RecordGoBackToPortLabel"
			: "raltelix.app.information.RecordStopAttempt";
		// Localizator.Get falls back to an empty string when the key is missing. The button shows
		// the text in upper case and the menu label shows it as is. For example, an arrived boat
		// uses the go-back-to-port key.
		string recordBackToPort = Localizator.Get( key, string.Empty );
		m_buttonStop.GetComponentInChildren<Text>().text = recordBackToPort.ToUpper();
		
		/// And its overlay menu label
		m_buttonStopMenuLabel.text = recordBackToPort;

		// Only the waiting state arms Command.Start; any later state falls through to the stop
		// layout.
		if( boatState.state == StateInRace.waiting )
		{
			Debug.Log($"[Record buttons] Player is waiting, displaying start buttons".ColorTo(InitColor));
			m_currentCommand = Command.Start;
			
			m_preStartContainer.SetActive( false );
			m_preStartRaceNotStartedContainer.SetActive( false );

			m_startContainer.gameObject.SetActive     ( true  );
			m_stopContainer.SetActive                 ( false );
			m_buttonStopMenuContainer.SetActive       ( false );
			return true;
		}


		// Player racing + arrived
		Debug.Log($"[Record buttons] Player is racing or arrived, displaying stop buttons".ColorTo(InitColor));
		// Both racing and arrived boats get Command.Stop. For arrived boats, _OnButtonClick skips
		// the popup, and _OnStartStopChoice resets the record instead of calling the server.
		m_currentCommand = Command.Stop;
		
		m_preStartContainer.SetActive                 ( false );
		m_preStartRaceNotStartedContainer.SetActive   ( false );
		
		m_startContainer.SetActive                    ( false );
		m_stopContainer.SetActive                     ( true  );
		m_buttonStopMenuContainer.SetActive           ( true  );
		
		return true;
	}

	/// <summary>
	/// Uses the same key choice as RefreshStartStopButtons and _OnStartStopChoiceDone; all three
	/// must change together to keep the labels consistent.
	/// </summary>
	private void UpdateLoca()
	{
		if( Game.Instance == null )
		{
			return;
		}
		
		DataBoatState boatState = Game.Instance.PlayersManager?.Me?.BoatState;
		if( boatState == null )
		{
			return;			
		}

		var key = boatState.state == StateInRace.arrived
			? "raltelix.app.information.RecordGoBackToPortLabel"
			: "raltelix.app.information.RecordStopAttempt";
		string recordBackToPort = Localizator.Get( key, string.Empty );
		m_buttonStop.GetComponentInChildren<Text>().text = recordBackToPort.ToUpper();

		m_buttonStopMenuLabel.text = recordBackToPort;
	}

	#endregion
	// -----------------------------------------------


	#region Fullpack

	private TimeCounter m_fullpackTimeCounter;
	/// <summary>
	/// Refresh fullpack buttons' displays based on player's bot state (checking timer to know if it should display the fullpack promotion).
	/// </summary>
	public void RefreshFullpackButtons()
	{
		// This overload is the OnBoatStateRefreshed handler; it only looks up the local player's
		// boat state and delegates.
		Game game = Game.Instance;
		PlayerMe player = game?.PlayersManager?.Me;
		DataBoatState boatState;
		if( player == null || (boatState = player.BoatState) == null )
		{
			Debug.LogError($"[Record buttons] Could not init the record fullpack button because no proper player or boat state could be found".ColorTo(ErrorColor));
			return;
		}
		
		RefreshFullpackButtons( boatState );
	}

	/// <summary>
	/// Refresh fullpack buttons' displays based on given boat state (checking timer to know if it should display the fullpack promotion).
	/// </summary>
	/// <param name="boatState"></param>
	public void RefreshFullpackButtons( DataBoatState boatState )
	{
		// Captured by the counter callbacks below, so the label loops keep using the length from
		// this call.
		int numButtons = m_fullpackButtons.Length;

		// The old counter is stopped and its callbacks dropped first, so a previous timer cannot
		// rewrite labels or re-hide buttons after this call has decided.
		m_fullpackTimeCounter.Stop();
		m_fullpackTimeCounter.OnCounterEnd    = null;
		m_fullpackTimeCounter.OnCounterUpdate = null;
		
		// Hide the fullpack buttons if player has the fullpack already or the timer is over can se skip it
		Timer timer;
		// The promo is hidden when disabled, when the boat already has the full option, when there
		// is no early-bird timer, or when no time is left. For example, an EndTimestamp of 1000
		// against a server time of 1200 gives -200, so the promo is hidden. Short-circuiting
		// assigns timer only when every earlier check passed.
		if( !m_canDisplayFullpackPromo
			|| boatState.IsFullOption() || boatState.earlyBirdTimer == null || (timer = boatState.earlyBirdTimer).EndTimestamp - TimeUtils.UnixTimeStampNowServer <= 0 )
		{
			for( int i = 0 ; i < numButtons; ++i )
			{
				m_fullpackTimeLabels[i].text = "00d 00h 00s";
				m_fullpackButtons[i].gameObject.SetActive( false );
			}
			
			return;
		}

		// Show the buttons
		for( int i = 0 ; i < numButtons; ++i )
		{
			m_fullpackButtons[i].gameObject.SetActive( true );
		}

		// Fetched once and captured, so each tick formats with this instance.
		Localizator localizator = Game.Instance.Localizator;
		// Each tick rewrites every label with the remaining seconds formatted by FormatDuration.
		m_fullpackTimeCounter.OnCounterUpdate += ( seconds ) =>
		{
			for( int i = 0; i < numButtons; ++i )
			{
				m_fullpackTimeLabels[i].text = VRStringUtils.FormatDuration( seconds, localizator, 0, false );
			}
		};
		
		// Hide and deactivate buttons if time is over
		m_fullpackTimeCounter.OnCounterEnd += () =>
		{
			for( int i = 0; i < numButtons; ++i )
			{
				m_fullpackTimeLabels[i].text = "00d 00h 00s";
				m_fullpackButtons[i].gameObject.SetActive( false );
			}
		};
		
		// Starts the countdown toward the early-bird timer; OnCounterEnd hides the buttons when it
		// runs out.
		m_fullpackTimeCounter.Go( timer );
	}

	#endregion
	// -----------------------------------------------


	/// <summary>
	/// Resets record buttons to the start state.
	/// </summary>
	public void OnRecordReset()
	{
		// Forces the start layout locally with no server call. Because success is true, the ghost
		// is set up again, checkpoints refresh, the map recenters and the problem flags are
		// cleared.
		m_currentCommand = Command.Start;
		_OnStartStopChoiceDone( true );
	}

	#region ON_CLICK

	private void _OnButtonClick( ButtonScaleOnMouse button )
	{
		// Any button other than the three known ones maps to None.
		Command command = button == m_buttonStart ? Command.Start
						: button == m_buttonStop || button == m_buttonStopMenu ? Command.Stop
						: Command.None;

		// Make sure to have the proper command
		if( command == Command.None )
		{
			// The default _Reset also hides every container and removes the listeners, so the
			// buttons stay gone until the next RefreshStartStopButtons.
			_Reset( "[RecordButtons] No proper command found" );
			return;
		}

		Game game = Game.Instance;
		GameSparksManager gm = game?.GameSparksManager;
		if( gm == null )
		{
			_Reset( "[RecordButtons] Could not find the GamesparkManager instance" );
			return;
		}
		
		// Generate confirmation message
		LobbyPopupManager popupManager = Singleton<LobbyPopupManager>.Instance;
		if( popupManager == null )
		{
			_Reset( "[RecordButtons] Could not find the popup manager to display confirmation popup" );
			return;
		}
		
		// Block buttons interactions
		m_buttonStart.IsEnabled = false;
		// The buttons stay disabled until _OnStartStopChoiceDone re-enables them, which happens on
		// both the confirm and the cancel paths.
		m_buttonStop.IsEnabled = false;
		m_buttonStopMenu.IsEnabled = false;
			
		// Register the new command
		m_currentCommand = command;
		
		// Get text parameters from command
		string commandStr = m_currentCommand.ToString();

		// Null-conditional access makes a missing player or boat state fall through to the popup.
		PlayerMe player = game.PlayersManager?.Me;
		DataBoatState boatState = player?.BoatState;

		// ... except if the race is already ended and the player has arrived, prolly reseting it from podium popup
		if( boatState?.state == StateInRace.arrived )
		{
			// An arrived boat is confirmed directly, without the popup.
			_OnStartStopChoice(true);
			return;
		}
		
		// If not, display confirmation popup
		Singleton<LobbyPopupManager>.Instance.OpenPopupByTag(
			"PopupInfoGeneric",
			new PopupInfoParams(
				PopupInfoOptionButtons.OKAndCancel,
				$"raltelix.app.information.Record{commandStr}ConfirmTitle",
				$"{commandStr} record attempt",
				$"raltelix.app.information.Record{commandStr}ConfirmContentMain",
				m_currentCommand == Command.Start ? "You're about to start a new record attempt." : "You're about to go back to the port, from where you can start a new record attempt.",
				false,
				$"raltelix.app.information.Record{commandStr}ConfirmContentSub",
				m_currentCommand == Command.Start ? "Do you want to proceed?" : "Do you want to proceed?",
				_OnStartStopChoice
			)
		);
	}

	/// <summary>
	/// Popup callback and direct entry point. The comparison this == null uses Unity's overloaded
	/// equality, so a callback that arrives after the component is destroyed is ignored. A refusal
	/// ends through the cancel path with the current command, so the same button is shown again.
	/// </summary>
	private void _OnStartStopChoice( bool choice )
    {
        if( this == null || m_currentCommand == Command.None )
        {
        	return;
        }
        
        if( !choice )
        {
	        _OnStartStopChoiceCancel();
        	return;
        }
        
		// Check if we're starting or stopping the attempt
		Game game = Game.Instance;
		GameSparksManager gm = game?.GameSparksManager;
        if( gm == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons] Could not find the Gamesparks manager" );
			return;
		}

		FSM fsm    = game.FSM;
		StateInGame state = fsm?.CurrState as StateInGame;
		if( state == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons] Could not find the fsm's StateInGame" );
			return;
		}
        
        // Both ids must be positive; zero or negative values mean the race infos were never
        // filled, and the request is not sent.
        int raceId = state.RaceInfos.raceId;
        int legNum = state.RaceInfos.legNum;
        if( raceId <= 0
            || legNum <= 0 )
        {
	        _OnStartStopChoiceCancel( $"[RecordButtons] No proper raceId ({raceId}) nor legNum ({legNum}) found" );
	        return;
        }
        
        // The blocker is raised only after every local check passes; later failures and server
        // responses lower it through _OnStartStopChoiceDone.
        IsBusy = true;

        if( m_currentCommand == Command.Stop ) // Stop current attempt
        {
        	PlayerMe player = game.PlayersManager?.Me;
	        if( player == null )
	        {
				_OnStartStopChoiceCancel( $"[RecordButtons] Trying to stop attempt PlayerMe could not be found" );
		        return;
	        }
				
	        // An arrived player is not sent to the server; the end-race popup performs the record
	        // reset instead.
	        if( player.State == StateInRace.arrived )
	        {
		        PopupEndRaceRecord popupEndRaceRecord = Singleton<PopupEndRaceRecord>.Instance;
		        if( popupEndRaceRecord == null )
		        {
					_OnStartStopChoiceCancel( $"[RecordButtons] Trying to reset record but command could not be found" );
			        return;
		        }
				popupEndRaceRecord.ForceRecordReset();
	        }
	        else
	        {
		        // The response continues in _OnStopRecordAttemptResponse.
		        gm.StopRecordAttempt( _OnStopRecordAttemptResponse, raceId, legNum );
	        }
        }
        else // Start new attempt
        {
			// The start chain is StartRecordAttempt, then _OnStartRecordAttemptResponse, then
			// GetBoatState, then _OnGetBoatState.
			gm.StartRecordAttempt( _OnStartRecordAttemptResponse, raceId, legNum );
        }
    }

    /// <summary>
    /// Logs the command being dropped and any error text, then ends with success false.
    /// m_currentCommand is left unchanged, so the same button comes back.
    /// </summary>
    private void _OnStartStopChoiceCancel( string errorLogStr = null )
    {
        Debug.LogWarningFormat($"[RecordButtons] {{0}} command canceled".ColorTo(CancelColor), m_currentCommand);
        if( !string.IsNullOrEmpty( errorLogStr ) )
        {
            Debug.LogError(errorLogStr.ColorTo(ErrorColor), this);
        }
        
        // Cancel command
        _OnStartStopChoiceDone(false);
    }

    private void _OnStartStopChoiceConfirm()
    {
	    // A confirmed Stop leads to Start and a confirmed Start leads to Stop, so after a
	    // successful start the stop layout appears along with the attempt-started message.
	    m_currentCommand = m_currentCommand == Command.Stop ? Command.Start : Command.Stop;
    	_OnStartStopChoiceDone(true);
    }

    /// <summary>
    /// The common end of every request path. It clears the pending data, re-enables the buttons,
    /// shows containers from m_currentCommand, and finally lowers the busy blocker.
    /// </summary>
    private void _OnStartStopChoiceDone( bool success )
    {
        m_pendingData = null;

        m_buttonStart     .IsEnabled = true;
        m_buttonStop      .IsEnabled = true;
        m_buttonStopMenu.IsEnabled = true;

        Debug.LogFormat($"[RecordButtons] command set to {{0}}".ColorTo(InitColor), m_currentCommand);
        
        /// Setup status
        bool isStop = m_currentCommand == Command.Stop;
        // None also counts as start here, so an unset command shows the start container.
        bool isStart = !isStop;
        m_startContainer.gameObject.SetActive     ( isStart );
        m_stopContainer.gameObject.SetActive      ( isStop  );
        m_buttonStopMenuContainer.gameObject.SetActive( isStop  );
        m_preStartContainer.SetActive             ( false   );
        m_preStartRaceNotStartedContainer.SetActive             ( false   );

        Game game = Game.Instance;
        
        // Refresh "Stop Attempt" button label
        if( isStop )
        {
	        // With no boat state, the labels keep their previous text.
	        DataBoatState boatState = game?.PlayersManager?.Me?.BoatState;
	        if( boatState != null )
	        {
		        var key = boatState.state == StateInRace.arrived
			        ? "raltelix.app.information.RecordGoBackToPortLabel"
			        : "raltelix.app.information.RecordStopAttempt";
		        string recordBackToPort = Localizator.Get( key, string.Empty );
		        m_buttonStop.GetComponentInChildren<Text>().text = recordBackToPort.ToUpper();
		        
		        /// And its overlay menu label
		        m_buttonStopMenuLabel.text = recordBackToPort;
	        }
        }
        
        /// Reset Ghost if trying to start record
        if( isStart )
        {
	        // The ghost is set up again whenever the start layout is shown, whether or not the
	        // request succeeded.
	        RecordGhostManager ghost = Singleton<RecordGhostManager>.Instance;
	        if( ghost != null )
	        {
		        ghost.Setup();
	        }
        }
        
		// /!\ No need to refresh the records displays, will be done by the GetBoatStateResponse /!\

		// Force refresh prediction
		PredictionManager prediction = game?.PredictionManager;
		// Runs on failure too, so the prediction display is always restored after a request.
		if( prediction != null )
		{
			prediction.IsStarted = true;
			prediction.IsActive = true;
			prediction.Show( true );
		}
		
		// On success, refresh race data, map and boat statuses
		if( success )
		{
			// Refresh race entry so isnt using old ghost or refreshing actions at next update
			FSM fsm = game?.FSM;
			// UpdateCheckpointsAndGates runs only when the in-game state already has entry data.
			StateInGame state = fsm?.CurrState as StateInGame;
			if( state != null && state.EnterRaceData != null )
			{
				state.UpdateCheckpointsAndGates();
			}

			// m_grid must be assigned in the inspector; it is used without a null check.
			m_grid.CenterOnPlayerBoat();
			
			// Force refresh boat statuses
			PlayerManager playerManager = game?.PlayerManager;
			if( playerManager != null )
			{
				// Clears the aground, was-aground and bad-sail flags, so no stale warnings carry
				// over into the new attempt.
				playerManager.RemoveAllProblemFlags( RaceProblem.wasAground, RaceProblem.aground, RaceProblem.badSail );
			}
			
			// Show message once the attempt has started
			if( isStop )
			{
				// At this point isStop means a Start was just confirmed, because the command was
				// flipped before this call.
				ActionMessages actionMessages = Singleton<ActionMessages>.Instance;
				if( actionMessages != null )
				{
					actionMessages.PushActionType( "RecordAttemptStarted", ActionMessage.Type.Regular );
				}
			}
		}
		
		// Refresh near fleet button visibility
		if( Singleton<BtnNearFleet>.Instance != null )
		{
			Singleton<BtnNearFleet>.Instance.UpdateVisibility();
		}
	    
        // Lowered last, after every display has been updated.
        IsBusy = false;
    }
    
    #endregion // ON_CLICK
    // -----------------------------------------------


    #region Response management

    /// <summary>
    /// Last request's pending data.
    /// </summary>
    private SanityCheckData m_pendingData;
    
	/// <summary>
	/// Manage response on stop attempt command.
	/// </summary>
	private void _OnStopRecordAttemptResponse( ResponseStopRecordAttempt response )
	{
		// A null result means one of the checks failed; that check has already run the cancel
		// path.
		m_pendingData = _StartStopChoiceSanityCheck( response, "Stop" );
		if( m_pendingData == null )
		{
			_OnStartStopChoiceCancel( "Stop canceled due to errors" );
			return;
		}

		// Remove trajectory and workaround StealthMode/next stealth not being reset to 0
		Game game = Game.Instance;
		PlayerMe playerMe = game?.PlayersManager?.Me;
		if( playerMe != null )
		{
			// The response boat state is patched locally before it is handed on: the trajectory is
			// dropped and the stealth fields are zeroed. Its state is set to waiting so the
			// displays treat the player as back at port.
			playerMe.trajectoryPoints = null;
		}
		response.boatState.stealthMode = 0;
		response.boatState.tsNextAvailableStealth = 0;
		response.boatState.state = StateInRace.waiting;
		
		// Refresh the refresh manager's playerme to immediately update displays (the command 'StopRecordAttempt' already does it on RS side)
		m_pendingData.RefreshManagerBoatState( response.boatState, Command.Stop );
		
		// Force the trajectory to cleanup even without a refresh calculation
		FSM fsm    = game?.FSM;
		StateInGame state = fsm?.CurrState as StateInGame;
		if( playerMe != null && state != null )
		{
			// Clears the drawn trajectory now rather than waiting for the next calculation.
			state.ForceBoatTrajectoryClear( playerMe );
		}

		// Done
		_OnStartStopChoiceConfirm();
	}

	/// <summary>
	/// Manage response on the start attempt command.
	/// WARNING : This command DOESN'T update the GetBoatState or Race scene cache on server side, so after confirming the request, we have to refresh the GetBoatState
	/// </summary>
	private void _OnStartRecordAttemptResponse( ResponseStartRecordAttempt response )
	{
		// Uses the same checks as the stop response; the pending data survives until
		// _OnGetBoatState uses it.
		m_pendingData = _StartStopChoiceSanityCheck( response, "Start" );
		if( m_pendingData == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons][_OnStartRecordAttemptResponse] Start canceled due to errors" );
			return;
		}

		Game game = Game.Instance;
		FSM fsm    = game?.FSM;
		StateInGame state = fsm?.CurrState as StateInGame;
		if( state == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons][_OnStartRecordAttemptResponse] Start canceled because we could not find the fsm's StateInGame" );
			return;
		}
        
		int raceId = state.RaceInfos.raceId;
		int legNum = state.RaceInfos.legNum;
        
		GameSparksManager gm = game?.GameSparksManager;
		if( gm == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons][_OnStartRecordAttemptResponse] Start canceled because gamesparks manager could not be found" );
			return;
		}
		
		BoatActionsManager injector = Singleton<BoatActionsManager>.Instance;
		if( injector != null )
		{
			// Asked before the boat-state fetch below; skipped when no BoatActionsManager exists.
			injector.ForceServerUpdate();
		}

		/// IMPORTANT : Since the 'StartRecordAttempt' Gamesparks command doesn't update the GetBoatState and Race scene caches, we need to ask it anyway and update strings and displays before anything else
		gm.GetBoatState( _OnGetBoatState, raceId, legNum );
	}
	
	/// <summary>
	/// Last step of the start chain. It spreads the fresh boat state into every FSM state that
	/// holds race entry data, then confirms.
	/// </summary>
	private void _OnGetBoatState( ResponseGetBoatState response )
	{
		if( response == null || !response.IsValid )
		{
			_OnStartStopChoiceCancel( "[RecordButtons][_OnGetBoatState] Start canceled because GetBoatState didn't work" );
			return;
		}
		
		Game game = Game.Instance;
		PlayerMe player = game?.PlayersManager?.Me;
		if( player == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons][_OnGetBoatState] Start canceled because current player could not be found" );
			return;
		}
		
		FSM fsm    = game.FSM;
		if( fsm == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons][_OnGetBoatState] Start canceled because FSM could not be found" );
			return;
		}

		// GetState fetches the states whether or not they are current, unlike CurrState elsewhere,
		// so the viewer and loading caches are updated as well.
		StateInGame state = fsm.GetState<StateInGame>();
		StateInViewer stateViewer = fsm.GetState<StateInViewer>();
		StateInGameLoading stateLoading = fsm.GetState<StateInGameLoading>();
		if( state == null )
		{
			_OnStartStopChoiceCancel( "[RecordButtons][_OnGetBoatState] Start canceled because we could not find the fsm's StateInGame" );
			return;
		}

		// Refresh race entry)
		EnterRaceData entryRace = state.EnterRaceData;
		// The entry data is updated and then written back through the property. The response is
		// then replaced by CurrentBoatState, so the other states receive the merged result.
		entryRace.OnNewBoatState( response );
		state.EnterRaceData = entryRace;
		response = state.EnterRaceData.CurrentBoatState;

		// Also refresh in viewer
		if( stateViewer != null && stateViewer.EnterRaceData != null )
		{
			entryRace = stateViewer.EnterRaceData;
			entryRace.OnNewBoatState( response );
			stateViewer.EnterRaceData = entryRace;
		}

		// And in reload
		if( stateLoading != null && stateLoading.EnterRaceData != null )
		{
		entryRace = stateLoading.EnterRaceData;
			entryRace.OnNewBoatState( response );
			stateLoading.EnterRaceData = entryRace;
		}

		// Refresh the refresh manager's playerme to immediately update displays even if we're not expecting a fresh calculation
		if( m_pendingData != null )
		{
			// Stamped with the current server time before RefreshManager receives it.
			response.boatState.lastCalcDate = TimeUtils.UnixTimeStampNowServer;
			m_pendingData.RefreshManagerBoatState( response.boatState, Command.Start );
		}

		_OnStartStopChoiceConfirm();
	}

	/// <summary>
	/// Produced only when the response is valid and both the player and RefreshManager exist; it
	/// carries that RefreshManager to the update step.
	/// </summary>
	private sealed class SanityCheckData
	{
		private readonly RefreshManager m_refreshManager;
		
		public SanityCheckData( PlayerMe playerMe, RefreshManager refreshManager )
		{
			m_refreshManager = refreshManager;
		}
		
		
		public void RefreshManagerBoatState( DataBoatState boatState, Command command )
		{
			// Refresh flags are applied only for Stop; Start passes false. The first argument tags
			// the caller for RefreshManager.
			bool applyBoatStateRefreshFlags = command == Command.Stop;
			m_refreshManager.RefreshBoatState("RecordButton." + nameof(RefreshManagerBoatState) + "(1)",
				boatState, applyBoatStateRefreshFlags );
		}
	}

		
	/// <summary>
	/// Check if responses are correctly received.
	/// </summary>
	private SanityCheckData _StartStopChoiceSanityCheck<T>( ResponseBase<T> response, string commandStr ) where T : ResponseBase<T>
	{
		// Every failure runs the cancel path itself before returning null.
		if( response == null
		    || !response.IsValid )
		{
			_OnStartStopChoiceCancel( $"[RecordButtons][{commandStr}] No proper response from server" );
			return null;
		}

		Game game = Game.Instance;
		PlayerMe player = game?.PlayersManager?.Me;
		if( player == null )
		{
			_OnStartStopChoiceCancel( $"[RecordButtons][{commandStr}] Could not find current player" );
			return null;
		}
		
		RefreshManager refreshManager = Singleton<RefreshManager>.Instance;
		if( refreshManager == null ) 
		{
			_OnStartStopChoiceCancel( $"[RecordButtons][{commandStr}] refreshManager not found" );
			return null;
		}

		return new SanityCheckData( player, refreshManager );
	}
	
	#endregion // RESPONSE MANAGEMENT
	
	/// <summary>
	/// Opens the credits shop for the current race. ShouldDisplayFullPack is true only when a boat
	/// state exists and IsFullOption returns false; a null boat state compares as not equal to
	/// false.
	/// </summary>
	private void _OnFullpackButtonClick()
	{
		Game game = Game.Instance;
		FSM fsm    = game?.FSM;
		StateInGame state = fsm?.CurrState as StateInGame;
		if( state == null )
		{
			Debug.LogError($"[RecordButtons][_OnFullpackButtonClick] Could not show the shop because no proper in-game fsm state could be found".ColorTo(ErrorColor));
			return;
		}
		
		OverlayPopupCreditsShop.RaceData raceData = state.RaceInfos.ToCreditsShopRaceData();
		raceData.ShouldDisplayFullPack = game.PlayersManager?.Me?.BoatState?.IsFullOption() == false;
		
		// try to open credits shop
		Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("CreditsShop", raceData);
	}
	
	/// <summary>
	/// Clears the command, lowers the blocker directly when busy, removes the listeners and can
	/// hide every container. The null checks cover the call from OnDestroy, when the referenced
	/// objects may already be destroyed.
	/// </summary>
	private void _Reset( string errorLogStr = null, bool shouldDeactivateContainers = true )
	{
		m_currentCommand = Command.None;
		if( m_isBusy )
		{
			m_isBusy = false;
			
			Game game = Game.Instance;
			if( game != null )
			{
				game.SetGlobalBlockerVisible( false );
			}
		}
		
		if ( m_buttonStart      != null ) m_buttonStart     .RemoveAllClickListeners();
		if ( m_buttonStop       != null ) m_buttonStop      .RemoveAllClickListeners();
		if ( m_buttonStopMenu != null ) m_buttonStopMenu.RemoveAllClickListeners();

		if( shouldDeactivateContainers )
		{
			if ( m_preStartContainer  != null ) m_preStartContainer.SetActive( false );
			if ( m_preStartRaceNotStartedContainer  != null ) m_preStartRaceNotStartedContainer.SetActive( false );
			if ( m_startContainer     != null ) m_startContainer    .SetActive( false );
			if ( m_stopContainer      != null ) m_stopContainer     .SetActive( false );
			if ( m_buttonStopMenuContainer != null ) m_buttonStopMenuContainer.SetActive( false );
		}
		
		if( !string.IsNullOrEmpty( errorLogStr ) )
		{
			Debug.LogError($"{errorLogStr}".ColorTo(ErrorColor), this);
		}
	}

	#region Sub

	/// <summary>
	/// None means no armed action, Start arms a new attempt and Stop ends or resets the current
	/// one.
	/// </summary>
	public enum Command
	{
		None,
		Start,
		Stop,
	}

	#endregion
	// -----------------------------------------------
}
