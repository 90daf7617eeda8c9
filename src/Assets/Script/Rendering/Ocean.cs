using UnityEngine;

namespace Natural
{
    /// <summary>
    /// The viewer's ocean surface (the "Ocean_LOD0" mesh that PerfManager feeds with its material)
    /// </summary>
    public class Ocean : ControlledSetupEntity
    {
    }
}
