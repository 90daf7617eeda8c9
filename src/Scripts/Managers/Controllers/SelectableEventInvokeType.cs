/// <summary>
/// Which events a selectable control manager fires when set
/// </summary>
public enum SelectableEventInvokeType
{
    None,
    Update,
    Selection,
    Both,
}
