// Stand-in for the FXAA camera effect (an image-effect script, not part of this source): nothing
// is rendered here, so it sets nothing up and passes no image on.
using UnityEngine;

public class FXAA : MonoBehaviour
{
    protected void Start() { }
    public void OnRenderImage(RenderTexture source, RenderTexture destination) { }
}
