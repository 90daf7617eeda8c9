// Status of a race leg, as the server sends it in the legs list ("status").
// Declared in time order: callers compare them (status < LegStatus.ended...).
public enum LegStatus
{
    future,             // announced, not open yet
    opened,             // open, default when the server sends none
    registering,        // registrations open before the start
    preStart,           // start sequence running
    started,            // race running
    currentRankedLeg,   // leg over, its ranking still the current one of the race
    ended               // leg over, ranking final
}
