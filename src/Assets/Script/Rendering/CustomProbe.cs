/*
 * Builds a cube render texture at the chosen edge length, re-renders a camera into it on a fixed
 * interval, and hands the texture to the scene's MaterialManager as its sky cubemap. Start creates
 * the texture before the first scheduled render and before handing it over.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Rendering
{
    public class CustomProbe : MonoBehaviour
    {
        /// <summary>
        /// Each value is the cube face edge length in pixels.
        /// </summary>
        private enum RESOLUTIONS
        {
            _2048 = 2048,
            _1024 = 1024,
            _512 = 512,
            _256 = 256,
            _128 = 128,
            _64 = 64,
            _32 = 32,
            _16 = 16,
        }

        public RenderTexture CubeMap;

        public Camera Kodak360;
        [SerializeField] private RESOLUTIONS resolution = RESOLUTIONS._128;
        /// <summary>
        /// Read only once in Start, so changing it later does not alter the schedule.
        /// </summary>
        public float UpdateEveryNSec = 5;

        public void Start()
        {
            Debug.LogWarning("Custom probe object: " + gameObject.name);

            CubeMap = new RenderTexture((int)resolution, (int)resolution, 0, RenderTextureFormat.ARGB32);
            CubeMap.dimension = TextureDimension.Cube;
            CubeMap.name = "SkyReflection";
            CubeMap.Create();
            // Looked up by method name, so renaming UpdateCubemap silently stops the refresh; a
            // zero delay schedules the first render right away.
            InvokeRepeating("UpdateCubemap", 0, UpdateEveryNSec);
            // Requires a MaterialManager in the scene, since the result of the lookup is used
            // directly.
            FindObjectOfType<MaterialManager>().skyCubemap = CubeMap;
        }

        void UpdateCubemap()
        {
            if (CubeMap != null && Kodak360 != null)
            {
                Kodak360.RenderToCubemap(CubeMap);
            }
        }

        private void OnDisable()
        {
            CubeMap.Release();
        }

        /// <summary>
        /// Renders immediately, outside the repeating schedule.
        /// </summary>
        public void ForceRendering()
        {
            UpdateCubemap();
        }
    }
}
