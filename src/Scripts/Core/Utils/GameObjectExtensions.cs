using UnityEngine;

/// <summary>
/// Shortcuts on game objects and behaviours
/// </summary>
public static class GameObjectExtensions
{
  /// <summary>
  /// Restart a coroutine by name (stops the running one first)
  /// </summary>
  public static void StopAndStartCoroutine(this MonoBehaviour behaviour, string methodName)
  {
    behaviour.StopCoroutine(methodName);
    behaviour.StartCoroutine(methodName);
  }

  public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
  {
    T component = gameObject.GetComponent<T>();
    return component != null ? component : gameObject.AddComponent<T>();
  }

  public static void SetLayerRecursively(this GameObject gameObject, int layer)
  {
    gameObject.layer = layer;
    foreach (Transform child in gameObject.transform)
    {
      child.gameObject.SetLayerRecursively(layer);
    }
  }
}
