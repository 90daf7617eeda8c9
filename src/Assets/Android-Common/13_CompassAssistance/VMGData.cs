/// <summary>
/// Best VMG found for a wind: the TWA giving it, its heading, the boat speed and the VMG (knots)
/// </summary>
public struct VMGData
{
    public float TWA;
    public float Heading;
    public float Speed;
    public float VMG;
}
