// Stand-in for UnityEngine.LayerMask (Unity cannot run here): Unity's built-in layers keep their
// numbers; each other name the game asks for gets the next free layer from 8, as project settings would.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct LayerMask
    {
        static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };
        static int s_next = 8;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) { return -1; }
            if (!s_layers.TryGetValue(layerName, out int layer))
            {
                if (s_next > 31) { return -1; }
                s_layers[layerName] = layer = s_next++;
            }
            return layer;
        }
    }
}
