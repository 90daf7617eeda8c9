/// <summary>
/// One state of the game's FSM (login, lobby, race...).
/// The FSM calls Begin when entering it, Update each frame while current, End when leaving it.
/// </summary>
public class State
{
  private readonly string m_name;

  public State(string name)
  {
    m_name = name;
  }

  /// <summary>
  /// Name the state is registered and changed to with
  /// </summary>
  public string Name
  {
    get { return m_name; }
  }

  /// <summary>
  /// Machine owning the state (set when added)
  /// </summary>
  public FSM FSM { get; set; }

  /// <summary>
  /// True while the machine is in this state
  /// </summary>
  public bool IsCurrent
  {
    get { return FSM != null && FSM.CurrState == this; }
  }

  // Race infos of a state that is about no race (empty)
  readonly RaceLegInfos m_noRaceInfos = new RaceLegInfos();

  /// <summary>
  /// Race infos of the race the state is about (empty infos by default)
  /// </summary>
  public virtual RaceLegInfos RaceInfos
  {
    get { return m_noRaceInfos; }
    set { }
  }

  public virtual void Begin(object arg = null)
  {
  }

  public virtual void End()
  {
  }

  public virtual void Update()
  {
  }

  /// <summary>
  /// Name of the state to go back to on error or back key
  /// </summary>
  public virtual string FallbackState()
  {
    return "StateInLobby";
  }

  /// <summary>
  /// Loading progress of the state, from 0 to 1 (1 when ready)
  /// </summary>
  public virtual float StateProgress()
  {
    return 1f;
  }

  /// <summary>
  /// Go to the fallback state
  /// </summary>
  public void Fallback()
  {
    if (FSM != null) FSM.FallbackState();
  }

  protected void ChangeState(string name, object arg = null)
  {
    if (FSM != null) FSM.ChangeState(name, arg);
  }
}
