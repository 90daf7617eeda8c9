/// <summary>
/// Kinds of log messages, each shown in its color (see StringExtension.ColorTo)
/// </summary>
public enum ColorType
{
  Info,
  Message,
  Success,
  Loaded,
  Warning,
  Error
}
