/// <summary>
/// A boat's state in a race, as the server names it; ordered from before the start to after the finish
/// </summary>
public enum StateInRace
{
    unset = -1,
    none = 0,
    subscribed,
    preparation,
    beenInHarbor,
    waiting,
    racingWaitingStart,
    started,
    racing,
    aground,
    racingStillWaitToFinish,
    racingFinish,
    arrived,
    finished,
    ended,
    dsq,
}
