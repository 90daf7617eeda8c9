/*
 * Shows one player's boat on the map. It colours the boat's mesh renderers from the player's
 * colours and status, scales and turns it, and switches its selection circle, its status pointer
 * and an arrow prefab that can take the model's place. Colour changes go through _ColorizeBoat
 * into UpdateAlpha, which writes the material colours. Scale changes go through RefreshScale,
 * which multiplies m_baseScale by m_overrideScale and also rescales the outline. Update fades the
 * local player's boat each frame from the grid zoom. Moves are either instant or tweened by a
 * coroutine, and SetTransformation, SetRotation and UpdateColorStatus return early once OnDestroy
 * has run.
 */
using System.Collections;
using UnityEngine;

public class BoatDisplay : MonoBehaviour {
    public static Color ICON_COLOR_ALT = new Color(88f / 255f, 88f / 255f, 91f / 255f, 0.9f);
    public static Color OUTLINE_COLOR_REAL = new Color(0f, 0f, 0f, 214f / 255f);
    public static Color OUTLINE_COLOR_REGULAR = new Color(1f, 1f, 1f, 200f / 255f);

    public static Color CIRCLE_COLOR_DEFAULT = ColorExtensions.FromHexa(default(Color), "#56595EFF");

    /// <summary>
    /// Static, so it is shared by every instance. Start reads it once, so changing it later does
    /// not touch boats that have already started.
    /// </summary>
    public static bool SHOULD_DISPLAY_TRAIL = false;

    // Filled & updated in Editor Script
    public PlayerBase Player;

    public bool IsOutOfBounds;

    /// <summary>
    /// These renderers get the player's main and detail colours, while m_allRenderers only get
    /// their alpha rewritten, and m_mediumModelDetailRenderers are only switched on or off.
    /// </summary>
    [SerializeField] private MeshRenderer[] m_colorableRenderers;
    [SerializeField] private MeshRenderer[] m_allRenderers;
    [SerializeField] private MeshRenderer[] m_mediumModelDetailRenderers;

    /// <summary>
    /// Peak roll in degrees that SetRotation adds from the heading: sin(yaw) * MaxZRotation, so a
    /// yaw of 90 gives 30 and a yaw of 270 gives -30.
    /// </summary>
    public float MaxZRotation = 30;

    [SerializeField] private GameObject m_modelContainer;
    /// <summary>
    /// Indexed by BoatDetailLevel; the setter keeps only the matching entry active.
    /// </summary>
    [SerializeField] private GameObject[] m_modelsDetail;
    [SerializeField] private GameObject m_trailContainer;
    [SerializeField] private GameObject m_pointerContainer;

    [SerializeField] private SpriteRenderer m_pointIcon;
    [SerializeField] private SpriteRenderer m_circle;
    [SerializeField] private SpriteRenderer m_pointer;
    [SerializeField] private Texture2D m_detailsTexture;
    [SerializeField] private Texture2D m_noDetailsTexture;

    [SerializeField] private Texture2D m_iconTextureMe;
    [SerializeField] private Texture2D m_iconTextureCertified;
    [SerializeField] private Texture2D m_iconTextureBranding;
    [SerializeField] private Texture2D m_iconTextureMedia;
    [SerializeField] private Texture2D m_iconTextureChampion;
    [SerializeField] private Texture2D m_iconTextureVSR;
    [SerializeField] private Texture2D m_iconTextureReal;
    [SerializeField] private Texture2D m_iconTextureFriend;
    [SerializeField] private Texture2D m_iconTextureTeam;
    [SerializeField] private Texture2D m_iconTextureFirst;

    [SerializeField] private Sprite m_textureRadarFilled;
    [SerializeField] private Sprite m_textureRadarOutline;
    private bool m_isDestroyed;

    private Color m_color = Constants.MainColorBoatDefault;
    /// <summary>
    /// Null means the boat has no detail colour, and UpdateAlpha then puts m_noDetailsTexture on
    /// the materials.
    /// </summary>
    private Color? m_colorDetails;
    private Color? m_outlineColor;
    private BoatDetailLevel m_detailLevel;
    private bool m_isPointed;
    private bool m_isInArrowMode;
    /// <summary>
    /// Created the first time arrow mode is turned on, then kept and reused for later switches.
    /// </summary>
    private GameObject m_arrowContainer;

    private bool m_canDisplayPointer = true;
    public bool CanDisplayPointer {
        get => m_canDisplayPointer;
        set {
            if (m_canDisplayPointer == value) {
                return;
            }

            m_canDisplayPointer = value;
            RefreshPointerVisibility();
        }
    }
    public SpriteRenderer Circle {
        get => m_circle;
    }

    public SpriteRenderer Pointer {
        get => m_pointer;
    }

    public SpriteRenderer PointerIcon {
        get => m_pointIcon;
    }

    public GameObject PointerContainer {
        get => m_pointerContainer;
    }

    private float m_overrideScale = 1f;
    public float OverrideScale {
        get => m_overrideScale;
        // Values below 1 become 1 for the local player and for the "pilotBoat" status, so 0.5
        // becomes 1 for them. Values of 1 or more pass through, and an unchanged value skips
        // RefreshScale.
        set {
            // Check if a player is me, because we want it not to scale down when camera gets far, use Status instead of IsMe, because logo on other boats apears when camera gets really far, because there is limit on how far boats can go
            if (value < 1f && Player != null)
            {
                if (Player.IsMe)
                {
                    value = 1f;
                }
                else if (Player.Status == "pilotBoat")
                {
                    value = 1f;
                }
            }

            if (m_overrideScale == value) {
                return;
            }

            m_overrideScale = value;
            RefreshScale();
        }
    }

    public bool IsInArrowMode {
        // Only a setter exists. The arrow takes over the model container's active state, so a
        // hidden boat stays hidden after the swap, and turning the mode off hands the arrow's
        // state back to the model.
        set {
            if (value == m_isInArrowMode) {
                return;
            }
            m_isInArrowMode = value;

            if (value) {
                if (m_arrowContainer == null) {
                    m_arrowContainer = Instantiate(Resources.Load("Prefabs/Boat/BoatArrow")) as GameObject;
                }

                // Passing false keeps the local values that follow relative to the model's parent,
                // so the arrow sits at the boat's origin and is laid flat by the 90 degree X turn.
                m_arrowContainer.transform.SetParent(m_modelContainer.transform.parent, false);
                m_arrowContainer.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
                m_arrowContainer.transform.localPosition = Vector3.zero;
                // Gives the inner arrow sprite the current main colour; UpdateAlpha tints it again
                // whenever the alpha changes.
                m_arrowContainer.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = m_color;
                m_arrowContainer.SetActive(m_modelContainer.activeSelf);

                m_modelContainer.SetActive(false);
            }
            else if(m_arrowContainer != null){
                m_modelContainer.SetActive(m_arrowContainer.activeSelf);
                m_arrowContainer.SetActive(false);
            }
        }
    }

    private bool m_areMediumModelDetailsShown = true;
    public bool ShouldShowMediumModelDetails {
        get => m_areMediumModelDetailsShown;
        set {
            if(m_areMediumModelDetailsShown == value) {
                return;
            }

            m_areMediumModelDetailsShown = value;
            // A null or empty renderer array still records the flag, so the getter reports the
            // requested value.
            if (m_mediumModelDetailRenderers == null || m_mediumModelDetailRenderers.Length == 0) {
                return;
            }
            foreach (var renderer in m_mediumModelDetailRenderers) {
                renderer.enabled = value;
            }
        }
    }

    public bool IsPointed {
        get => m_isPointed;
        set {
            if (m_isPointed == value) {
                return;
            }

            m_isPointed = value;
            UpdateCircle();
        }
    }

    public BoatDetailLevel BoatDetailLevel {
        get => m_detailLevel;
        set {
            // The level is clamped to the last model. With 3 models, level 5 becomes 2 and is
            // stored back, so the getter returns 2. A negative level matches no index, so every
            // model is turned off.
            m_detailLevel = value;
            int level = (int)value;
            int modelLength = m_modelsDetail.Length;

            if (level >= modelLength) {
                level = modelLength - 1;
                m_detailLevel = (BoatDetailLevel)level;
            }

            for (int i = 0; i < modelLength; ++i) {
                m_modelsDetail[i].SetActive(i == level);
            }
        }
    }

    public Color Color {
        get => m_color;
    }

    public Color? DetailsColor {
        get => m_colorDetails;
    }

    public GameObject ModelContainer {
        get {
            // Gives whichever object is on screen, so ToggleVisibility and other callers act on
            // the arrow while arrow mode is on.
            if (m_isInArrowMode && m_arrowContainer != null) {
                return m_arrowContainer;
            }
            return m_modelContainer;
        }
    }

    public GameObject TrailContainer {
        get => m_trailContainer;
    }

    public MeshRenderer[] AllRenderers {
        get => m_allRenderers;
    }

    private MapDisplayGrid grid;
    private BoatOutline boatOutline;

    private void Awake() {
        // Searched once in the scene; if none is found, Update skips the zoom fade.
        grid = FindObjectOfType<MapDisplayGrid>();
        boatOutline = GetComponent<BoatOutline>();
    }

    private void OnEnable() {
        UpdateCircle();
    }

    private void OnDisable() {
        // Forces the circle off, whatever the player or pointed state.
        UpdateCircle(true);
    }

    private void Start() {
        if (!SHOULD_DISPLAY_TRAIL && m_trailContainer != null) {
            m_trailContainer.SetActive(false);
        }

        if (m_pointIcon != null) {
            // Keeps the icon's X and Y and sets only its local Z to -0.1.
            m_pointIcon.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x, m_pointIcon.transform.localPosition.y, -0.1f);
        }
    }

    private void OnDestroy() {
        // Clears the trajectory line on the same object, then marks the display destroyed so the
        // guarded methods stop changing the transform or materials.
        if (gameObject != null) {
            BoatTrajectoryLine lineTrajectory = gameObject.GetComponent<BoatTrajectoryLine>();
            if(lineTrajectory != null) {
                lineTrajectory.Clear();
            }
        }
        m_isDestroyed = true;
        Player = null;
        m_colorableRenderers = null;
    }

    private void Update() {
        if(grid != null && Player != null && Player.IsMe) {
            // Fade for the local player only: alpha = max(min((1 - ZoomLinear) * 10, 2) / 2, 0.1).
            // ZoomLinear 0.95 gives 0.25, 0.8 or lower gives 1, and 1 gives the 0.1 floor. This
            // writes all the materials every frame.
            float zoomLinear = 1f - grid.ZoomLinear;
            UpdateAlpha(Mathf.Max(Mathf.Min(zoomLinear * 10, 2f) / 2, 0.1f));
        }
    }

    public void SetRotation(Vector3 eulerRotation) {
        if(m_isDestroyed) {
            return;
        }


        // A null player or the "pilotBoat" status gets no roll; every other boat rolls by the sine
        // of its yaw, so a yaw of 0 or 180 gives none.
        if (Player!=null && Player.Status!= "pilotBoat") {
            float angle = (eulerRotation.y * Mathf.PI) / 180f;
            eulerRotation.z = Mathf.Sin(angle) * MaxZRotation;
        }
        else {
            eulerRotation.z = 0;
        }


        transform.rotation = Quaternion.Euler(eulerRotation);

        // No rotation on recursive
        eulerRotation = m_trailContainer.transform.eulerAngles;
        eulerRotation.z = 0;
        m_trailContainer.transform.rotation = Quaternion.Euler(eulerRotation);

        // Rotate text container
        if (m_pointerContainer != null) {
            // Resets the pointer to zero world rotation each time, so it does not turn or roll
            // with the boat.
            m_pointerContainer.transform.rotation = Quaternion.Euler(Vector3.zero);
        }

        // Rotate circle container
        if (m_circle != null) {
            m_circle.gameObject.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f)); //* reapplying correct rotation on circle for whater reason rotation gets changed when zooming in on cammera inside of BoatRadarEffect.cs script
        }
    }

    public void RefreshScale() {
        // For example, scale 2 passed to SetTransformation for the local player gives a base of
        // 2.9, and with an override of 1 the local scale is 2.9 on every axis.
        transform.localScale = Vector3.one * m_baseScale * m_overrideScale;
        _RefreshOutlineScale();
    }

    private float m_baseScale = 1f;
    /// <summary>
    /// Set through UpdateAlpha's overrideScale argument (0.75 or 0.56 from UpdateColorStatus) and
    /// multiplied by m_overrideScale in _RefreshOutlineScale.
    /// </summary>
    private float m_outlineBaseScale = 1f;
    public void SetTransformation(Vector3 position, Vector3 eulerRotation, float scale, float animationTimeS = 0, bool? canShowPointerNullable = null) {
        if(m_isDestroyed) {
            return;
        }

        if(Player != null && Player.IsMe) {
            // The local player's boat is drawn 1.45 times bigger before the base scale is stored.
            scale = scale * 1.45f;
        }
        m_baseScale = scale;
        RefreshScale();
        
        // The pointer setting changes only when a value is passed; null leaves it as it is.
        if (canShowPointerNullable != null) {
            CanDisplayPointer = (bool)canShowPointerNullable;
        }

        // Also stops a ScaleUp or ScaleDown toggle coroutine and any earlier move, so the newest
        // call wins.
        StopAllCoroutines();
        // An inactive object cannot run coroutines, so it snaps straight to the target.
        if (animationTimeS <= 0 || !isActiveAndEnabled) {
            transform.position = position;
            SetRotation(eulerRotation);
        }
        else {
            // On this path the target yaw comes from Player.Heading at each tween step, so Player
            // must be non-null.
            StartCoroutine(_AnimateBoatTo(animationTimeS, transform.position, transform.rotation, position, Transitions.Type.easeOut));
        }
    }

    [Header("Tween Animations")]
    [SerializeField] public float scaleUpTweenDuration = 1.2f;
    [SerializeField] Transitions.Type scaleUpTransition = Transitions.Type.easeInBounce;
    [SerializeField] public float scaleDownTweenDuration = 0.9f;
    [SerializeField] Transitions.Type scaleDownTransition = Transitions.Type.easeInBounce;
    /// <summary>
    /// Outline scale used while the boat is fully shown: set at the end of ScaleUp and at the start
    /// of ScaleDown.
    /// </summary>
    [SerializeField] float overrideOutlineScale = 0.9f;

    public void ScaleUp() {
        Vector3 startScale = Vector3.one * 0.01f;
        // The scale at this moment becomes the grow target, and ScaleDown later shrinks from this
        // same captured value rather than from the current scale.
        initScale = gameObject.transform.localScale;

        Tween tween = new Tween(gameObject);
        tween.TweenScale(startScale,
                         initScale,
                         scaleUpTransition,
                         scaleUpTweenDuration);

        // Only one toggle runs at a time. A stopped toggle leaves the layer and outline scale as
        // it last set them.
        if (m_toggleCoroutine != null) {
            StopCoroutine(m_toggleCoroutine);
        }
        m_toggleCoroutine = StartCoroutine(ToggleAnimation(true, tween, startScale));
    }

    public void ScaleDown() {
        Vector3 endScale = Vector3.one * 0.01f;
        Tween tween = new Tween(gameObject);
        tween.TweenScale(initScale,
                         endScale,
                         scaleDownTransition,
                         scaleDownTweenDuration);

        if (m_toggleCoroutine != null) {
            StopCoroutine(m_toggleCoroutine);
        }
        m_toggleCoroutine = StartCoroutine(ToggleAnimation(false, tween, initScale));
    }

    Vector3 initScale;
    private Coroutine m_toggleCoroutine;

    IEnumerator ToggleAnimation(bool scaleUp, Tween toggleTween, Vector3 startScale) {
        // Snaps to the start scale before the first frame, so the tween does not flash the boat at
        // its old size.
        gameObject.transform.localScale = startScale;

        if (boatOutline != null) {
            // While growing, the outline scale stays at 0 until the tween ends; while shrinking,
            // it keeps the full override until the end.
            boatOutline.OverrideScale = scaleUp ? 0f : overrideOutlineScale;
        }
        yield return new WaitForEndOfFrame();

        // The layer switches at the start of the animation, so a shrinking boat already moves to
        // "HiddenBoats" before it gets small.
        gameObject.SetLayerRecursively(LayerMask.NameToLayer(scaleUp ? "Boats" : "HiddenBoats"));
        while (!toggleTween.IsFinished) {
            // The tween is driven by hand here, one step at the end of each frame, until it
            // reports finished.
            toggleTween.Update();
            yield return new WaitForEndOfFrame();
        }

        if (boatOutline != null) {
            boatOutline.OverrideScale = scaleUp ? overrideOutlineScale : 0f;
        }
    }

    public void ToggleVisibility(bool isVisible) {
        // All three containers must be assigned; PointerContainer has no null check.
        ModelContainer.SetActive(isVisible);
        TrailContainer.SetActive(isVisible);
        PointerContainer.SetActive(isVisible);
    }

    public void ForceColor(Color color, Color? detailsColor = null, bool shouldUpdate = true) {
        m_color = color;
        // The detail colour is kept only when it is given and differs from the main colour, so red
        // with red gives null.
        m_colorDetails = detailsColor.HasValue && detailsColor != color ? detailsColor : (Color?)null;

        if (shouldUpdate) {
            // _ColorizeBoat gets the raw detail colour and clears it for any status other than
            // "real". With shouldUpdate false, the filtered value stays for a later RefreshColor.
            // NaN leaves the outline base scale unchanged.
            _ColorizeBoat(color, detailsColor, float.NaN, (Player != null && Player.Status == "real") ? OUTLINE_COLOR_REAL : OUTLINE_COLOR_REGULAR);
        }
    }

    public void RefreshColor() {
        // Applies the stored colours again. Because _ColorizeBoat drops the detail colour for
        // other statuses, only "real" boats keep one after this.
        _ColorizeBoat(m_color, m_colorDetails, float.NaN, (Player != null && Player.Status == "real") ? OUTLINE_COLOR_REAL : OUTLINE_COLOR_REGULAR);
    }

    public void UpdateColorStatus(bool shouldHidePointer = false, bool shouldHideCircle = false) {
        if(m_isDestroyed) {
            return;
        }

        if (Player != null) {
            m_color = Player.Color1;
            m_colorDetails = Player.Color2;
        }
        else {
            // A boat with no player is drawn white with no detail colour.
            m_color = Color.white;
            m_colorDetails = null;
        }

        UpdateCircle(shouldHideCircle);

        // The pointer, icon and recolouring below run only when both pointer fields are assigned.
        // Otherwise the call only stores colours and updates the circle.
        if (m_pointerContainer != null && m_pointer != null) {
            m_pointerContainer.SetActive(CanDisplayPointer);
            if (Player == null) {
                m_pointer.gameObject.SetActive(false);
            }
            else {
                // The pointer shows only when Constants returns a colour for this player's status.
                // Its alpha is set to 0.9 and the icon is grey on bright pointers and white
                // otherwise.
                Color? pointerColor = Constants.GetPointerColorByPlayerStatus(Player);
                if (pointerColor != null) {
                    m_pointer.gameObject.SetActive(true);
                    Color pointerColorValue = (Color)pointerColor;
                    pointerColorValue.a = 0.9f;
                    Color iconColor = Constants.IsBrightColor(pointerColorValue) ? BoatDisplay.ICON_COLOR_ALT : new Color(1, 1, 1, 0.9f);
                    m_pointer.color = pointerColorValue;
                    m_pointIcon.sprite = GetSpriteForType(Player);
                    m_pointIcon.color = iconColor;
                }
                else {
                    m_pointer.gameObject.SetActive(false);
                }
            }

            // The outline base scale is 0.75 for the local player and 0.56 for others, with the
            // dark outline colour for the "real" status.
            _ColorizeBoat(m_color, m_colorDetails, Player != null && Player.IsMe ? 0.75f : 0.56f, Player != null && Player.Status == "real" ? OUTLINE_COLOR_REAL : OUTLINE_COLOR_REGULAR);
        }
    }

    public void RefreshPointerVisibility() {
        if (m_pointerContainer != null) {
            m_pointerContainer.SetActive(m_canDisplayPointer);
        }
    }

    public void InitRadarAnimation() {
        BoatRadarEffect radarEffect = GetComponentInChildren<BoatRadarEffect>();
        if (radarEffect != null) {
            radarEffect.InitRadarAnimation();
        }
    }

    /// <summary>
    /// Checks in priority order: local player, then rank 1 in a regular race, then a record race
    /// (rank 1 with a best ghost present, or a leading ghost), then team, followee and the status
    /// strings. Returns null when none match. Each call builds a new centred Sprite and needs
    /// Game.Instance and its FSM.
    /// </summary>
    private Sprite GetSpriteForType(PlayerBase player) {
        Texture2D iconTexture = null;

        Game game = Game.Instance;
        FSM fsm = game.FSM;
        StateInGame currentState = fsm.CurrState as StateInGame;

        RecordGhostManager recordGhostManager = RecordGhostManager.Instance;

        if (player.IsMe) {
            iconTexture = m_iconTextureMe;
        }
        else if (currentState != null && currentState.RaceInfos.raceType == RaceType.regular && player.BoatState.rank == 1) {
            iconTexture = m_iconTextureFirst;
        }
        else if (currentState != null && currentState.RaceInfos.raceType == RaceType.record &&
                 ((recordGhostManager != null && recordGhostManager.GhostPlayerBest != null && player.BoatState.rank == 1) ||
                  (player.PlayerType == PlayerType.Ghost && (player as PlayerGhost).IsLeader)))
        {
            iconTexture = m_iconTextureFirst;
        }
        else if (player.IsTeam)
        {
            iconTexture = m_iconTextureTeam;
        }
        else if (player.IsFollowee) {
            iconTexture = m_iconTextureFriend;
        }
        else if (player.Status == "certified") {
            iconTexture = m_iconTextureCertified;
        }
        else if (player.Status == "champion") {
            iconTexture = m_iconTextureChampion;
        }
        else if (player.Status == "top") {
            iconTexture = m_iconTextureVSR;
        }
        else if (player.Status == "sponsor") {
            iconTexture = m_iconTextureBranding;
        }
        else if (player.Status == "real") {
            iconTexture = m_iconTextureReal;
        }

        return iconTexture != null ? Sprite.Create(iconTexture, new Rect(0.0f, 0.0f, iconTexture.width, iconTexture.height), new Vector2(0.5f, 0.5f)) : null;
    }

    private void UpdateCircle(bool shouldForceHide = false) {
        // The local player gets the filled circle and takes priority over being pointed; a pointed
        // boat that is not the local player gets the outline circle.
        bool shouldShow = Player != null ? Player.IsMe : false;

        if (m_circle != null) {
            if ((shouldShow || m_isPointed) && !shouldForceHide) {
                m_circle.color = Color.white;
                m_circle.sprite = shouldShow ? m_textureRadarFilled : m_textureRadarOutline;
                m_circle.enabled = true;
            }
            else {
                m_circle.enabled = false;
            }
        }
    }

    /// <summary>
    /// Stores the colours, picks the alpha and hands everything to UpdateAlpha, which does the
    /// actual material writes.
    /// </summary>
    private void _ColorizeBoat(Color mainColor, Color? detailsColor = null, float overrideScale = float.NaN, Color? outlineColor = null) {
        m_color = mainColor;
        m_colorDetails = detailsColor;
        m_outlineColor = outlineColor;

        // Starts from the last alpha applied, so recolouring keeps the local player's zoom fade.
        // Ghosts are set to 0.55 instead.
        float alpha = currentAlpha;
        // Check if the current player is a ghost, to reduce its alpha.
        if (Player != null && Player.PlayerType == PlayerType.Ghost) {
            alpha = 0.55f;
        }

        if (Player == null || Player.Status != "real") {
            m_colorDetails = null;
        }

        UpdateAlpha(alpha, overrideScale);
    }

    private float currentAlpha = 1f;
    private void UpdateAlpha(float alpha, float overrideScale = float.NaN) {
        // Stored so the next _ColorizeBoat keeps this alpha. The main and detail colours both take
        // it before they are written out.
        currentAlpha = alpha;
        m_color.a = alpha;
        if (m_colorDetails != null) {
            m_colorDetails = new Color(((Color)m_colorDetails).r, ((Color)m_colorDetails).g, ((Color)m_colorDetails).b, alpha);
        }

        //outline
        if (boatOutline != null) {
            boatOutline.OverrideAlpha = alpha;
            if (m_outlineColor != null) {
                boatOutline.LineColor = (Color)m_outlineColor;
            }
            // NaN keeps the previous outline base scale, so only UpdateColorStatus changes it.
            if (!float.IsNaN(overrideScale)) {
                m_outlineBaseScale = overrideScale;
            }
            _RefreshOutlineScale();
        }

        Color c;
        if (m_arrowContainer) {
            c = Color.white;
            // The arrow background is white at 0.63 of the boat's alpha, so an alpha of 0.5 gives
            // 0.315.
            c.a = 0.63f * alpha;
            m_arrowContainer.transform.GetChild(0).GetComponent<SpriteRenderer>().color = c;
            m_arrowContainer.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = this.m_color;
        }

        // The main colour goes into _Color and/or _Tint, depending on which the material has.
        // Materials with _DetailsTex get the details texture and colour when a detail colour
        // exists, and the no-details texture otherwise.
        foreach (var meshRenderer in m_colorableRenderers) {
            if (meshRenderer.material.HasProperty("_Color")) {
                meshRenderer.material.SetColor("_Color", m_color);
            }

            if (meshRenderer.material.HasProperty("_Tint") && meshRenderer.material.HasProperty("_Tint")) {
                meshRenderer.material.SetColor("_Tint", m_color);
            }

            if (m_colorDetails != null && meshRenderer.material.HasProperty("_DetailsTex")) {
                if (meshRenderer.material.HasProperty("_DetailsTex")) {
                    meshRenderer.material.SetTexture("_DetailsTex", m_detailsTexture);
                }

                meshRenderer.material.SetColor("_DetailsColor", ((Color)m_colorDetails));
            }
            else if (meshRenderer.material.HasProperty("_DetailsTex")) {
                meshRenderer.material.SetTexture("_DetailsTex", m_noDetailsTexture);
            }
        }

        // Must recolorize all renderer with alpha to prevent trace
        foreach (var meshRenderer in m_allRenderers) {
            // Each material keeps its own RGB here and only its alpha is replaced, so renderers in
            // both arrays end up with the main colour and the new alpha.
            if (meshRenderer.material.HasProperty("_Color")) {
                c = meshRenderer.material.GetColor("_Color");
                c.a = alpha;
                meshRenderer.material.SetColor("_Color", c);
            }

            if (meshRenderer.material.HasProperty("_Tint")) {
                c = meshRenderer.material.GetColor("_Tint");
                c.a = alpha;
                meshRenderer.material.SetColor("_Tint", c);
            }
        }
    }

    private void _RefreshOutlineScale() {
        if (boatOutline != null) {
            // For example, a base of 0.56 with an override scale of 0.5 gives 0.28.
            boatOutline.OverrideScale = m_outlineBaseScale * m_overrideScale;
        }
    }

    /// <summary>
    /// Moves the position in a straight line from start to target. The rotation blends from
    /// startRotation toward a yaw-only rotation built from Player.Heading, and SetRotation then
    /// works out the roll. tween.Update returns true while the tween is still running.
    /// </summary>
    private IEnumerator _AnimateBoatTo(float timeS, Vector3 startPosition, Quaternion startRotation, Vector3 targetPosition, Transitions.Type transitionType) {
        Vector3 eulerRotation = Vector3.zero;
        Tween tween = new Tween(gameObject);
        tween.TweenFunctionFloat(ratio => {
            eulerRotation.y = Player.Heading;
            SetRotation(Quaternion.Lerp(startRotation, Quaternion.Euler(eulerRotation), ratio).eulerAngles);
            transform.position = Vector3.Lerp(startPosition, targetPosition, ratio);
        }, 0f, 1f, transitionType, timeS);

        while (tween.Update()) {
            yield return new WaitForEndOfFrame();
        }
    }
}
