/*
 * Shows one boat model as a rotating or posed 3D preview, with the render texture image optionally
 * fading in as it moves. SetModel puts a copy of a prefab under this transform, turns off its
 * gameplay parts, and hides its mesh renderers behind a loading icon until HideLoading runs,
 * either directly or through the callback SetTexture hands to the model's TextureContainer.
 * Setting DisplayMode replaces two tweens that move this transform toward the rotation or fixed
 * pose, and Update advances them, then spins the transform in Rotation mode. Low and VeryLow
 * quality presets override all of this with a static pose each frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Boat3DDisplay : MonoBehaviour {
    /// <summary>
    /// The DisplayMode setter tweens None toward the rotation pose like Rotation, but Update
    /// advances no tweens and applies no spin for None.
    /// </summary>
    public enum Mode {None, Rotation, Fixed}

    /// <summary>
    /// When true, the image alpha follows the position tween's Percent while that tween runs.
    /// </summary>
    public bool ShouldTweenAlphaWithPosition = false;

    [SerializeField]
    private RawImage m_renderTextureImage;
    /// <summary>
    /// Start pose, applied in Start and when SetModel resets; Euler values are in degrees.
    /// </summary>
    [SerializeField]
    private Vector3 m_startPosition = new Vector3(0, -5.5f, 70);
    [SerializeField]
    private Vector3 m_startRotation = new Vector3(0, 120, 0);
    [SerializeField]
    private Vector3 m_rotationPosition = new Vector3(0, -5.5f, 70);
    [SerializeField]
    private Vector3 m_rotationRotation = new Vector3(0, 120, 0);
    [SerializeField]
    private Vector3 m_fixPosition = new Vector3(1, -5.5f, 80);
    [SerializeField]
    private Vector3 m_fixRotation = new Vector3(-12, 40, 1);

    /// <summary>
    /// Degrees per second added to Y in Rotation mode; for example 20 at a deltaTime of 0.05 adds 1
    /// degree that frame.
    /// </summary>
    [SerializeField]
    private float m_rotationSpeed = 0;

    [SerializeField]
    private Shader m_stealthShader;

    [SerializeField]
    private GameObject loadingIcon;

    private Mode m_displayMode = Mode.Rotation;

    /// <summary>
    /// Both tweens are rebuilt on every DisplayMode assignment and set to null by Update once their
    /// Update() returns false.
    /// </summary>
    private Tween m_positionTween;
    private Tween m_rotationTween;

    /// <summary>
    /// The instantiated copy this component owns; SetModel destroys it before placing another.
    /// </summary>
    private GameObject m_currBoatGo;
    private BoatDisplay m_currBoatDisplay;

    /// <summary>
    /// Looked up once in Start; when null, the quality override is skipped.
    /// </summary>
    private InGameQualityManager m_inGameQualityManager;

    // Generic procedural animation of the shown model: a swell's slow roll and pitch (degrees, and periods in seconds)
    private bool m_useGenericProceduralAnims = false;
    /// <summary>
    /// In Update, roll is 3·sin(2πt/6) and pitch is 1.5·sin(2πt/4), so at t = 1.5 s roll peaks at 3
    /// degrees, and at t = 1 s pitch is 1.5 degrees.
    /// </summary>
    private const float PROCEDURAL_ROLL_DEG = 3f;
    private const float PROCEDURAL_ROLL_PERIOD_S = 6f;
    private const float PROCEDURAL_PITCH_DEG = 1.5f;
    private const float PROCEDURAL_PITCH_PERIOD_S = 4f;

    public Mode DisplayMode {
        get {
            return m_displayMode;
        }
        // The old tweens are destroyed before new ones start, so assigning even the current mode
        // restarts both 0.5 s ease-out tweens from wherever the transform is now.
        set {
            if (m_currBoatGo != null)
            {
                // The cached component may be empty when the model exists, so it is fetched lazily
                // here.
                if (m_currBoatDisplay == null) {
                    m_currBoatDisplay = m_currBoatGo.GetComponent<BoatDisplay>();
                }

                if (m_currBoatDisplay != null) {
                    // Fixed gives false, Rotation and None give true.
                    m_currBoatDisplay.ShouldShowMediumModelDetails = !(value == Mode.Fixed);
                }
            }

            m_displayMode = value;

            if (m_positionTween != null) {
                m_positionTween.Destroy();
            }
            m_positionTween = new Tween(gameObject);

            if (m_rotationTween != null) {
                m_rotationTween.Destroy();
            }
            m_rotationTween = new Tween(gameObject);

            if (value == Mode.Fixed) {
                m_positionTween.TweenPos(m_fixPosition, Transitions.Type.easeOut, .5f, 0.0f, false);
                m_rotationTween.TweenRotation(new Vector3(m_fixRotation.x, m_fixRotation.y, m_fixRotation.z), Transitions.Type.easeOut, .5f, 0.0f, false, true);
            } else {
                m_positionTween.TweenPos(m_rotationPosition, Transitions.Type.easeOut, .5f, 0.0f, false);
                m_rotationTween.TweenRotation(new Vector3(m_rotationRotation.x, m_rotationRotation.y, m_rotationRotation.z), Transitions.Type.easeOut, .5f, 0.0f, false, true);
            }
        }
    }
    public float CurrentYRotation
    {
        // Read back from Euler angles, so the value is in Unity's 0 to 360 range rather than the
        // accumulated spin.
        get { return transform.localRotation.eulerAngles.y; }
    }

    /// <summary>
    /// A child placed in the scene is adopted as the model only if the first child carries a
    /// BoatDisplay.
    /// </summary>
    void Start() {
        if (transform.childCount > 0) {
            var firstChild = transform.GetChild(0).gameObject;

            var boatDis = m_currBoatDisplay = firstChild.GetComponent<BoatDisplay>();
            if (boatDis != null) {
                m_currBoatGo = firstChild;
            }
        }

        m_inGameQualityManager = FindObjectOfType<InGameQualityManager>();

        transform.localPosition = m_startPosition;
        transform.localEulerAngles = m_startRotation;

        // Going through the property starts the tweens from the start pose toward the rotation
        // pose.
        DisplayMode = Mode.Rotation;
    }

    void Update() {
        if (m_inGameQualityManager != null) {
            // The early return skips the tweens, so they stay unfinished while the preset is low
            // and continue once it rises.
            if (m_inGameQualityManager.CurrentPreset == InGameQualityManager.Presets.Low || m_inGameQualityManager.CurrentPreset == InGameQualityManager.Presets.VeryLow) {
                transform.localPosition = m_fixPosition;
                transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
                return;
            }
        }

        if (m_currBoatGo == null)
            return;

        // This writes the child model's rotation, not this transform's, so the sway combines with
        // the parent's spin and tweens.
        if (m_useGenericProceduralAnims) {
            float roll = PROCEDURAL_ROLL_DEG * Mathf.Sin(2f * Mathf.PI * Time.time / PROCEDURAL_ROLL_PERIOD_S);
            float pitch = PROCEDURAL_PITCH_DEG * Mathf.Sin(2f * Mathf.PI * Time.time / PROCEDURAL_PITCH_PERIOD_S);
            m_currBoatGo.transform.localRotation = Quaternion.Euler(new Vector3(pitch, 0, roll));
        }

        if (DisplayMode == Mode.Rotation) {
            if (m_positionTween != null) {
                // A false result means the tween is done; the transform snaps to the exact target
                // and the image returns to opaque white.
                if (m_positionTween.Update() == false) {
                    m_positionTween.Destroy();
                    m_positionTween = null;
                    transform.localPosition = m_rotationPosition;
                    if (m_renderTextureImage != null)
                    {
                        m_renderTextureImage.color = Color.white;
                    }
                } else if (ShouldTweenAlphaWithPosition && m_renderTextureImage != null) {
                    m_renderTextureImage.color = new Color(1.0f, 1.0f, 1.0f, m_positionTween.Percent);
                }
            }

            if (m_rotationTween != null) {
                if (m_rotationTween.Update() == false) {
                    m_rotationTween.Destroy();
                    m_rotationTween = null;
                    transform.localEulerAngles = m_rotationRotation;
                } else {
                    // While the rotation tween runs, the spin below is skipped so it does not
                    // fight the tween; the position tween has already advanced this frame.
                    return;
                }
            }

            // X and Z are forced to zero each frame and only Y accumulates.
            Vector3 eulerAngles = transform.localEulerAngles;
            eulerAngles.x = 0;
            eulerAngles.y += Time.deltaTime * m_rotationSpeed;
            eulerAngles.z = 0;
            transform.localEulerAngles = eulerAngles;
        } else if (DisplayMode == Mode.Fixed) {
            if (m_positionTween != null) {
                if (m_positionTween.Update() == false) {
                    m_positionTween.Destroy();
                    m_positionTween = null;
                    transform.localPosition = m_fixPosition;
                    if (m_renderTextureImage != null) {
                        m_renderTextureImage.color = Color.white;
                    }
                } else if (ShouldTweenAlphaWithPosition && m_renderTextureImage != null) {
                    m_renderTextureImage.color = new Color(1.0f, 1.0f, 1.0f, m_positionTween.Percent);
                }
            }

            if (m_rotationTween != null) {
                if (m_rotationTween.Update() == false) {
                    m_rotationTween.Destroy();
                    m_rotationTween = null;
                    transform.localEulerAngles = m_fixRotation;
                } else {
                    return;
                }
            }
        }
    }

    public void Clear() {
        // Passing null destroys the current model and hides the loading icon.
        SetModel(null);
    }

    /// <summary>
    /// Returns false only when boatGo is null; a NaN forcedYRotation keeps the current yaw.
    /// </summary>
    public bool SetModel(GameObject boatGo, float forcedYRotation = float.NaN, bool shouldResetToStartPosition = false, bool canShowLoading = true, bool useGenericProceduralAnims = false) {
        loadingIcon.SetActive(false);
        m_useGenericProceduralAnims = useGenericProceduralAnims;

        if (!float.IsNaN(forcedYRotation)) {
            var localRot = transform.localRotation.eulerAngles;
            localRot.y = forcedYRotation;
            transform.localRotation = Quaternion.Euler(localRot);
        }

        if (m_currBoatGo != null) {
            // Unity defers destruction to the end of the frame, so the references are cleared here
            // at once.
            Destroy(m_currBoatGo);
            m_currBoatGo = null;
            m_currBoatDisplay = null;
        }

        if (boatGo == null) {
            HideLoading();
            return false;
        }

        // After parenting, the local position, rotation and scale are reset so the copy sits
        // exactly at this transform.
        m_currBoatGo = Instantiate(boatGo);
        m_currBoatGo.transform.SetParent(transform, true);
        m_currBoatGo.transform.localPosition = Vector3.zero;
        m_currBoatGo.transform.localRotation = Quaternion.Euler(Vector3.zero);
        m_currBoatGo.transform.localScale = Vector3.one;

        var boatDis = m_currBoatDisplay = m_currBoatGo.GetComponent<BoatDisplay>();
        if (boatDis != null) {
            boatDis.ModelContainer.SetActive(true);
            boatDis.RefreshPointerVisibility();
            boatDis.TrailContainer.SetActive(false);

            Color rendererColor;
            MeshRenderer[] allRenderers = boatDis.AllRenderers;
            // Every listed renderer is switched on and, where the material has _Color or _Tint,
            // that colour's alpha is set to 1.
            foreach (var renderer in allRenderers) {
                renderer.enabled = true;
                renderer.gameObject.SetActive(true);
                if (renderer.material.HasProperty("_Color")) {
                    rendererColor = renderer.material.GetColor("_Color");
                    rendererColor.a = 1;
                    renderer.material.SetColor("_Color", rendererColor);
                }
                if (renderer.material.HasProperty("_Tint"))
                {
                    rendererColor = renderer.material.GetColor("_Tint");
                    rendererColor.a = 1;
                    renderer.material.SetColor("_Tint", rendererColor);
                }
            }

            var circleRenderer = boatDis.Circle;
            if (circleRenderer != null) {
                circleRenderer.enabled = false;
            }

            var pointerContainer = boatDis.PointerContainer;
            if (pointerContainer != null) {
                pointerContainer.SetActive(false);
            }

            boatDis.BoatDetailLevel = BoatDetailLevel.Medium;
            // Disabling the component stops Unity from calling its per-frame methods on the copy.
            boatDis.enabled = false;
        }

        var traj = m_currBoatGo.GetComponent<BoatTrajectoryLine>();
        if (traj != null) {
            traj.enabled = false;
        }

        var collider = m_currBoatGo.GetComponent<SphereCollider>();
        if (collider != null) {
            collider.enabled = false;
        }

        var allChildrenTransform = m_currBoatGo.GetComponentsInChildren<Transform>();
        foreach (var t in allChildrenTransform) {
            // The root and every descendant move to layer 11.
            t.gameObject.layer = 11;
        }

        // The current yaw, which may come from forcedYRotation, is written into all three stored
        // poses, permanently changing them for later calls; the pose is reset and the current mode
        // reassigned to restart the tweens.
        if (shouldResetToStartPosition) {
            var boatY = transform.localEulerAngles.y;
            m_startRotation.y = boatY;
            m_rotationRotation.y = boatY;
            m_fixRotation.y = boatY;

            transform.localPosition = m_startPosition;
            transform.localEulerAngles = m_startRotation;

            DisplayMode = m_displayMode;
        }

        m_currBoatGo.SetActive(true);
        if (canShowLoading)
        {
            // This hides the renderers just enabled, so the model stays invisible until
            // HideLoading.
            displayLoading();
        }
        return true;
    }

    /// <summary>
    /// Returns true when a TextureContainer is found, including on inactive children. The delegate
    /// combines the caller's callback with HideLoading, so when the container invokes it,
    /// HideLoading runs after the callback; a null callback leaves only HideLoading.
    /// </summary>
    public bool SetTexture(string textureUrl, bool stealthMode = false, Action callback = null) {

        if (m_currBoatGo != null)
        {
            var textureContainer = m_currBoatGo.GetComponentInChildren<TextureContainer>(true);
            if (textureContainer != null)
            {
                textureContainer.ApplyTexture(textureUrl, stealthMode, callback + HideLoading);
                return true;
            }
        }
        // Without a model or container, loading ends immediately so the icon is not left showing.
        HideLoading();
        return false;
    }

    private void displayLoading() {
        if (m_currBoatGo != null) {
            // Only MeshRenderers are affected; by default GetComponentsInChildren skips inactive
            // objects, such as the pointer container SetModel turned off.
            var renderer = m_currBoatGo.GetComponentsInChildren<MeshRenderer>();
            foreach (var skinned in renderer) {
                skinned.enabled = false;
            }
        }
        loadingIcon.SetActive(true);
    }

    private void HideLoading() {
        if (m_currBoatGo != null) {
            // This re-enables every MeshRenderer on active objects in the model, undoing
            // displayLoading.
            var skinnedRenderer = m_currBoatGo.GetComponentsInChildren<MeshRenderer>();
            foreach (var skinned in skinnedRenderer) {
                skinned.enabled = true;
            }
        }
        loadingIcon.SetActive(false);
    }
}
