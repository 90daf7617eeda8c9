using System.Collections.Generic;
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

  /// <summary>
  /// The T components of the direct children of the object (not its own)
  /// </summary>
  public static T[] GetComponentsInChildrenOnly<T>(this GameObject gameObject, bool includeInactive) where T : Component
  {
    List<T> result = new List<T>();
    foreach (Transform child in gameObject.transform)
    {
      if (!includeInactive && !child.gameObject.activeInHierarchy) continue;

      T component = child.GetComponent<T>();
      if (component != null) result.Add(component);
    }
    return result.ToArray();
  }

  /// <summary>
  /// The T components of the direct children of the given parent
  /// </summary>
  public static T[] GetComponentsInChildrenOnly<T>(this GameObject gameObject, GameObject parent, bool includeInactive) where T : Component
  {
    return (parent != null ? parent : gameObject).GetComponentsInChildrenOnly<T>(includeInactive);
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
