public enum BoatCardType
{
    NONE = 0,
    HL = 1, //Boat
    WF = 2, //Winch and Foil
    AS = 3, //Accessories
    WP = 4, //Waypoint
    PR = 5, //Progressive
    SM = 6, //SunMoon
}
