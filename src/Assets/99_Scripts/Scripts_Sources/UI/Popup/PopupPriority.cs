/// <summary>
/// Priority of an overlay popup: the managers show the highest one of their stack
/// </summary>
public enum PopupPriority
{
  Low,
  Regular,
  High
}
