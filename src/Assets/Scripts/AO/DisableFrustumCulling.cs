/*
 * At Start, replaces the shared mesh's bounds with a 100-unit cube around their original centre,
 * so culling keeps it drawn over a wider range of views.
 */
using UnityEngine;

namespace Rendering
{
    public class DisableFrustumCulling : MonoBehaviour
    {
        private void Start()
        {
            float ArSize = 100;
            var meshFiler = GetComponent<MeshFilter>();
            var bc = meshFiler.sharedMesh.bounds.center;
            meshFiler.sharedMesh.bounds = new Bounds(bc, Vector3.one * ArSize);
        }
    }
}
