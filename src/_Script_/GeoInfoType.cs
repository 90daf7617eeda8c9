/// <summary>
/// Kind of a map label, as the server names it
/// </summary>
public enum GeoInfoType
{
    POINT,
    CITY,
    COUNTRY,
    ISLAND,
    CONTINENT,
    SEA,
    OCEAN,
    ICELIMIT,
}
