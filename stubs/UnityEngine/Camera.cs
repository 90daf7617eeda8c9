// Stand-in for UnityEngine.Camera, Graphics and GL (Unity cannot run here): a camera holds its
// settings and maps screen points to world points and back with its projection (orthographic or
// perspective) and its transform; rendering calls draw nothing.
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        const float NearClipPlane = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return targetTexture ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture ? targetTexture.height : Screen.height; } }
        float Aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }

        // Half the view's height at a distance in front of the camera.
        float HalfHeight(float depth) { return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        /// <summary>Screen pixels (z: distance in front of the camera) to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * h * Aspect, (position.y / pixelHeight * 2f - 1f) * h, position.z);
            return transform.position + transform.rotation * local;
        }
        /// <summary>A world point to screen pixels (z: its distance in front of the camera).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0f) { return new Vector3(pixelWidth * 0.5f, pixelHeight * 0.5f, local.z); }
            return new Vector3((local.x / (h * Aspect) + 1f) * 0.5f * pixelWidth, (local.y / h + 1f) * 0.5f * pixelHeight, local.z);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            Vector3 direction = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, direction);
        }

        /// <summary>Nothing is drawn: the cube map counts as rendered.</summary>
        public bool RenderToCubemap(RenderTexture cubemap) { return true; }
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
    }

    public static partial class GL
    {
        public const int LINES = 1;
        public static void Begin(int mode) { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
        public static void End() { }
    }
}
