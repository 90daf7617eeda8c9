/// <summary>
/// Fades the element in each time it is shown
/// </summary>
public class FadeInOnEnable : FadeUI
{
  void OnEnable()
  {
    Play(false);
  }
}
