namespace Services.Api
{
	/// <summary>
	/// Event of the game's service API. PlayerInfosPopupManager names it through an alias
	/// ("Event", so that the name does not stand for UnityEngine.Event) and uses none of its members.
	/// </summary>
	public class Event
	{
	}
}
