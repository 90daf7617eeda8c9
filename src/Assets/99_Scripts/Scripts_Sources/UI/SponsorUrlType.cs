/// <summary>
/// Sponsor images of a race; the name is the suffix of the image file after the race id
/// </summary>
public enum SponsorUrlType
{
    logo,
    _raceLogo,
    _zoneLobby,
}
