using UnityEngine;

namespace Natural
{
    /// <summary>
    /// Base of the 3D scene's natural entities (weather, ocean) that the scene's controllers set up
    /// </summary>
    public abstract class ControlledSetupEntity : MonoBehaviour
    {
    }
}
