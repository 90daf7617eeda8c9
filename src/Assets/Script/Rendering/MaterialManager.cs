/*
 * Registers itself in Helper.SceneIndex, then feeds ocean rendering inputs into the LOD0 ocean
 * material held by Controllers.PerfManager. One second after Start it binds the reflection
 * texture, the reflection camera's aspect ratio and the occlusion texture. After that, each
 * physics step writes the boat and wake transforms into the same material.
 */
using UnityEngine;

using Natural;

namespace Rendering
{
    public class MaterialManager : MonoBehaviour
    {
        public RenderTexture skyCubemap;
        public RenderTexture reflectionTexture;
        public RenderTexture occlusionTexture;

        public Camera reflectionCamera;

        /// <summary>
        /// Boat &amp; wake datas
        /// </summary>
        public Transform boatTransform;
        public Transform wakeTransform;

        Ocean ocean;
        
        void Awake ()
        {
            Helper.SceneIndex.materialManager = this;
        }

        void Start ()
        {
            // Invoked by method name, so renaming SetupMaterials breaks this call without any
            // compile error.
            Invoke("SetupMaterials", 1f);
        }
        
        public void SetupMaterials()
        {
            //Set the reflection render texture to LOD0;
            Controllers.PerfManager.Ocean_LOD0.SetTexture(Shader.PropertyToID("_ReflectionTex"), reflectionTexture);
            // Height over width, cast to float to avoid integer division: a 1920x1080 camera gives
            // 1080 / 1920 = 0.5625.
            Controllers.PerfManager.Ocean_LOD0.SetFloat("reflection_ratio", (float)reflectionCamera.pixelHeight / (float)reflectionCamera.pixelWidth);
            Controllers.PerfManager.Ocean_LOD0.SetTexture("depth_texture", occlusionTexture);
        }

        void FixedUpdate()
        {
            // Shader updates are skipped until both transforms are assigned.
            if (wakeTransform == null || boatTransform == null)
            {
                return;
            }

            var m = Controllers.PerfManager.Ocean_LOD0;
            m.SetVector("wake_position", wakeTransform.position);
            m.SetVector("boat_position", boatTransform.position);
            // The shader's boat_forward receives the boat's local X axis.
            m.SetVector("boat_forward", boatTransform.right);
            // Euler angles arrive in degrees, each in the 0 to 360 range.
            m.SetVector("boat_euler", boatTransform.rotation.eulerAngles);
        }
    }
}
