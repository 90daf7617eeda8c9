// Type of a race leg, as the server sends it in the legs list ("raceType").
public enum RaceType
{
    leg,        // default: one leg of a race
    race,
    record,     // record attempt
    classic,
    regular
}
