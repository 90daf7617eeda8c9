/*
 * Replaces the FXAA pass with a blur material for each frame while ShouldBlur is set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraEffects : FXAA
{
    public bool ShouldBlur;

    [SerializeField]
    private Material m_blurMaterial;
    private Material m_blurMaterialInstance;
    [SerializeField]
    private float m_baseBlurIntensity = 25f;

    private void Start()
    {
        // A copy of the material, so setting _BlurIntensity leaves the shared asset untouched; at
        // 960 pixels wide, the default 25 becomes 12.5.
        m_blurMaterialInstance = new Material(m_blurMaterial);

        //computing the blur for the smoothest rendering, by target resolution
        m_blurMaterialInstance.SetFloat("_BlurIntensity", m_baseBlurIntensity * Screen.width / 1920f);
        base.Start();
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (ShouldBlur)
        {
            Graphics.Blit(source, destination, m_blurMaterialInstance);
        }
        else
        {
            base.OnRenderImage(source, destination);
        }
    }
}
