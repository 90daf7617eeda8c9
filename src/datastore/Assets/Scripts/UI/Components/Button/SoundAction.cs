/// <summary>
/// Interface sounds the SoundsManager plays (buttons, popups, transitions...)
/// </summary>
public enum SoundAction
{
  tap,
  defaultClick,
  hover,
  popSlide,
  whoosh,
  whooshReversed,
  menuErrorBackReturn,
  friendlyConfirmButton,
  flippingCoin,
  shuffleTiles
}
