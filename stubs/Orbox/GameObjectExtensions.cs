// Stand-in for Orbox's GameObject helpers (the Orbox library is not part of this source).
using UnityEngine;

namespace Orbox
{
    public static class GameObjectExtensions
    {
        /// <summary>The object's component of type T, added first if it has none.</summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
