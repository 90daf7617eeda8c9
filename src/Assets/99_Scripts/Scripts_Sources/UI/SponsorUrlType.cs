// Kind of race sponsor image: its name is the suffix of the image's file
// (RaceLegInfos.GetRaceSponsorImageUrl: "<raceId><name>.png")
public enum SponsorUrlType
{
    logo,
    _raceLogo,
    _zoneLobby
}
