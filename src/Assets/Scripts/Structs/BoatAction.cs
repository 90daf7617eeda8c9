public enum BoatActionType
{ // !! WARNING DO NOT TOUCH
    none = 0,
    heading,
    sail,
    wp,
    prog,
    stealth,
}
