using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// Scene controller
/// </summary>
public class SceneControllerVRO : MonoBehaviour 
{	
	//------------------------------------------------------------------------//
	// DELEGATES AND EVENTS												  //
	//------------------------------------------------------------------------//
	public delegate void SignalOnSceneChangingHandler	(string name);
	public delegate void SignalOnSceneLoadingHandler	(string name);
	public delegate void SignalOnSceneLoadedHandler		(string name);
	public delegate void SignalOnSceneChangedHandler	(string name);
	/// <summary>
	/// For a ChangeScene the order is Changing, then Loading when the fade in ends, then Loaded on
	/// sceneLoaded, then Changed when the fade out ends. OnDestroy clears all four.
	/// </summary>
	public event SignalOnSceneChangingHandler SignalOnSceneChanging;	// Event to fire, when the scene is about to change
    public event SignalOnSceneLoadingHandler SignalOnSceneLoading;		// Event to fire, when the scene has been fading in
	public event SignalOnSceneLoadedHandler SignalOnSceneLoaded;		// Event to fire, when the scene has been loaded & is about to fade out
	public event SignalOnSceneChangedHandler SignalOnSceneChanged;		// Event to fire, when the scene has changed & is finished fading out
	
	//------------------------------------------------------------------------//
	// INTERNAL CLASSES													  //
	//------------------------------------------------------------------------//
	[System.Serializable] public class MoveTweenSetup {
		public float DelayS = 0;
		public float OrigExtent = 400;
		public float TimeS = 0.4f;
		/// <summary>
		/// Each later layer starts this much later and runs this much shorter, so every layer ends
		/// at DelayS + TimeS. With the defaults that is 0.4 s. Layer 0 runs 0.4 s, layer 1 starts
		/// at 0.2 s and runs 0.2 s, and a third layer would get 0 s.
		/// </summary>
		public float DelayBetweenLayers = 0.2f;
		public Transitions.Type TransitionFadeIn = Transitions.Type.easeOut;
		public Transitions.Type TransitionFadeOut = Transitions.Type.easeIn;
	}

	//------------------------------------------------------------------------//
	// GENERIC MEMBERS														  //
	//------------------------------------------------------------------------//

	[Header("Images")]
	[SerializeField] private Image[] m_imagesLeft = null;
	[SerializeField] private Image[] m_imagesRight = null;
    protected Tween[] m_moveTweens = null;

	[Header("Tweens")]
	[SerializeField] private MoveTweenSetup m_moveTweenSetup = null;

	[Header("References")]
	[SerializeField] private GameObject m_container = null;
	[SerializeField] private CanvasGroup m_loadingIconCanvasGroup = null;

	// Internal
	protected string m_nextScene = null;
    protected bool m_nextSceneIsAsync = false;
	protected FadeDir m_fadeDir = FadeDir.NONE;
	/// <summary>
	/// False only suppresses the automatic fade out for the next load. Both load handlers set it
	/// back to true.
	/// </summary>
	protected bool m_shoulFadeoutOnSceneLoaded = true;

	//------------------------------------------------------------------------//
	// GETTERS																  //
	//------------------------------------------------------------------------//
	public bool IsFadingIn { get { return m_fadeDir == FadeDir.IN; } }
	public bool IsFadingOut { get { return m_fadeDir == FadeDir.OUT; } }
	/// <summary>
	/// The icon alpha is the only record of a finished fade. The 0.999 and 0.001 thresholds absorb
	/// float error from the tween.
	/// </summary>
	public bool IsFadedIn { get { return m_fadeDir == FadeDir.NONE && m_loadingIconCanvasGroup.alpha > 0.999f; } }
	public bool IsFadedOut { get { return m_fadeDir == FadeDir.NONE && m_loadingIconCanvasGroup.alpha < 0.001f; } }
	public string CurrSceneName { get { return SceneManager.GetActiveScene().name; }}
	public string NextSceneName { get { return m_nextScene; }}
	/// <summary>
	/// ChangeScene compares against this, so a scene that is already pending counts as the current
	/// one.
	/// </summary>
	public string TargetScene { get { return (m_nextScene != null) ? m_nextScene : CurrSceneName; }}

    /// <summary>
    /// Check if the scene has changed 
    /// </summary>
    public bool HasSceneChanged { get; private set; }
	/// <summary>
	/// Check if the Scene has be fully Loaded.
	/// It can be true while FadeOut is still playing!
	/// </summary>
	public bool IsSceneLoaded { get; private set; }
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
    	// Create tweens
    	int numImagesLeft = m_imagesLeft.Length;
    	int numImagesRight = m_imagesRight.Length;
    	// Left images take indices 0 to numImagesLeft-1 and right images follow them. The fade
    	// setup loops rely on this split.
    	m_moveTweens = new Tween[numImagesRight + numImagesLeft];
    	for (int i = 0; i < numImagesLeft; i++)
    	{
    		m_moveTweens[i] = new Tween(m_imagesLeft[i].gameObject);
    	}
    	for (int i = 0; i < numImagesRight; i++)
    	{
    		m_moveTweens[numImagesLeft + i] = new Tween(m_imagesRight[i].gameObject);
    	}

		// Hide container
		m_container.SetActive(false);
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start()
	{
		// The last sibling draws on top, so the overlay covers the rest of its canvas.
		transform.SetAsLastSibling();

		// Reset some stuff
		m_loadingIconCanvasGroup.alpha = 0;
        HasSceneChanged = false;
		IsSceneLoaded = false;

		// Listen
		SceneManager.sceneLoaded -= _OnSceneLoaded;
		SceneManager.sceneLoaded += _OnSceneLoaded;
	}

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    public void OnDestroy()
	{
		// Stops a pending LoadSceneAsync so it never reaches the bundle manager after destruction.
		StopAllCoroutines();

		// Stop listening
		SceneManager.sceneLoaded -= _OnSceneLoaded;

		// Clear listeners
		SignalOnSceneChanged = null;
		SignalOnSceneChanging = null;
		SignalOnSceneLoaded = null;
		SignalOnSceneLoading = null;
	}
	
	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	private void Update()
	{
		// Nothing to do?
		if(m_fadeDir == FadeDir.NONE)
		{
			return;
		}

		// Update tweens
		bool tweenFinished = true;
		int numTweens = m_moveTweens.Length;
		for(int i = 0; i < numTweens; i++)
		{
			// A tween returns true while it runs, and the step ends only when all return false.
			// With no images the loop is empty and the step ends on the next frame.
			if (m_moveTweens[i].Update()) tweenFinished = false;

			// Tween alpha of the icon! Do it only once (using the first tween)
			if (i == 0)
			{
				// Icon alpha follows the first tween only. Since all layers end at DelayS + TimeS,
				// the icon reaches its end together with the images.
				m_loadingIconCanvasGroup.alpha = (m_fadeDir == FadeDir.OUT) ?
					1f - m_moveTweens[i].Percent :
					m_moveTweens[i].Percent;
			}
		}

		// Can'y advance to next step if the scene has not been loaded yet :/
		if (m_fadeDir == FadeDir.OUT && !IsSceneLoaded) return;

		// Tweens complete? Next step!
		if(tweenFinished)
		{
			// The fade in is finished, so the overlay covers the screen. The container stays
			// active while the scene loads.
			if(m_fadeDir == FadeDir.IN)
			{
                Debug.LogFormat("[SceneControllerVRO] Loading scene {0}".ColorTo("7a92ffff"), m_nextScene);

				m_loadingIconCanvasGroup.alpha = 1f;
				if (SignalOnSceneLoading != null)
				{
                    SignalOnSceneLoading(m_nextScene);
                }

				// Reset some stuff
				IsSceneLoaded = false;

				// Only load scene if no async is being used
				if (!m_nextSceneIsAsync && !string.IsNullOrEmpty(m_nextScene)) {
					// IsSceneLoaded was just cleared, so the following fade out waits for this
					// load's sceneLoaded. For bundle loads nothing is loaded here, and
					// SignalOnSceneLoading above is raised a second time after
					// ChangeSceneFromBundle raised it first.
					SceneManager.LoadScene(m_nextScene);
				}
			}
			else if(m_fadeDir == FadeDir.OUT)
			{
                // Update only reaches this fade out step once IsSceneLoaded is true.
                Debug.LogFormat("[SceneControllerVRO] Changed scene to {0}".ColorTo("7a92ffff"), CurrSceneName);

				m_loadingIconCanvasGroup.alpha = 0f;
                HasSceneChanged = true;
                if (SignalOnSceneChanged != null)
				{
                    SignalOnSceneChanged(CurrSceneName);
				}

				// Hide container
				m_container.SetActive(false);
			}
            else
            {
				// Hide container
				m_container.SetActive(false);
			}

			// Cancel fade dir
			m_fadeDir = FadeDir.NONE;
		}
	}

    /// <summary>
    /// Changes scene with full fade animation sequence
    /// </summary>
    public virtual void ChangeScene( string scene, bool shouldFadeOutOnSceneLoaded = true, bool shouldAnimate = true, bool shouldForce = false )
	{
		// Same scene?
		if(!shouldForce && TargetScene == scene)
		{
			// The request is ignored and no events fire. The flag is restored so a value from an
			// earlier call cannot linger.
			m_shoulFadeoutOnSceneLoaded = true;
			return;
		}

        Debug.LogFormat("[SceneControllerVRO] Changing scene to {0}".ColorTo("7a92ffff"), scene);
        m_shoulFadeoutOnSceneLoaded = shouldFadeOutOnSceneLoaded;
		// Signals
		if (SignalOnSceneChanging != null) {
			SignalOnSceneChanging(scene);
		}

		// Setup
		m_nextScene = scene;
		// Marks the synchronous path, so Update calls LoadScene when the fade in finishes.
		m_nextSceneIsAsync = false;
		
		// Reset some stuff
		HasSceneChanged = false;

		// Finish everything immediately?
		if (!shouldAnimate)
		{
			// Temporarely set this to false
			m_shoulFadeoutOnSceneLoaded = false;

			// Set everything to the edge of the animation
			m_loadingIconCanvasGroup.alpha = shouldFadeOutOnSceneLoaded ? 0f : 1f;
			// With no fade running, alpha 0 makes IsFadedOut true and alpha 1 makes IsFadedIn
			// true. A later FadeOut or FadeIn then snaps its tweens to the end instead of
			// animating. Because m_shoulFadeoutOnSceneLoaded is false, _OnSceneLoaded will not
			// start a fade out.
			m_fadeDir = FadeDir.NONE;

			// Finish change scene here, since there will be no fade in anim that will go to the next point... this just handles the scene loading
            // Only load scene if no async is being used
            if (!m_nextSceneIsAsync && !string.IsNullOrEmpty(m_nextScene))
            {
                SceneManager.LoadScene(m_nextScene);
            }
        }
        else
		{
			// Update does the loading once this fade in completes.
			FadeIn();
		}
	}

	/// <summary>
	/// Changes scene with full fade animation sequence, except this targets a bundle and uses Async loading with a delay!
	/// IMPORTANT: Changescene needs to be called in a scene loaded by the bundle instead, to trigger the fade out!
	/// </summary>
	public virtual void ChangeSceneFromBundle( string bundleName, string scene, bool shouldFadeOutOnSceneLoaded = true )
	{
		// Setup
		m_nextScene = scene;
		// This path has no same-scene check and raises no SignalOnSceneChanging. The async flag
		// keeps Update from calling LoadScene when the fade in ends. The sceneLoaded listener is
		// removed below so that completion goes only through OnSceneLoadedFromBundle.
		m_nextSceneIsAsync = true;

		// Reset some stuff
		HasSceneChanged = false;
		m_shoulFadeoutOnSceneLoaded = shouldFadeOutOnSceneLoaded;

		// Stop listening
		SceneManager.sceneLoaded -= _OnSceneLoaded;

		// Signal
		if (SignalOnSceneLoading != null)
		{
            SignalOnSceneLoading(m_nextScene);
        }

		// Start loading with an async op
		StartCoroutine(LoadSceneAsync(bundleName, scene));

		// Fade in
		FadeIn();
	}
	/// <summary>
	/// A real-time wait, unaffected by Time.timeScale. 0.6 s is longer than the default fade in end
	/// of DelayS + TimeS = 0.4 s, so loading begins with the overlay fully shown.
	/// </summary>
	private System.Collections.IEnumerator LoadSceneAsync(string bundleName, string scene)
	{
		// Wait for the loading state to be fully displayed
		yield return new WaitForSecondsRealtime(0.6f);

		// Start loading
		Game.Instance.BundleManager.LoadScene(bundleName, scene, false, OnSceneLoadedFromBundle);
	}

	/// <summary>
	/// Cancels a sceen loading from bundle.
	/// </summary>
	public virtual void CancelSceneLoadingFromBundle(string bundleName)
    {
		HasSceneChanged = false;

		// Cancel bundle loading
		Game.Instance.BundleManager.CancelBundleLoading(bundleName);
	}

	/// <summary>
	/// Automatically called by the bundle when the scene is loaded
	/// </summary>
	private void OnSceneLoadedFromBundle(bool success)
	{
		// Mirrors _OnSceneLoaded. The callback carries no Scene, so the active scene name is
		// reported instead.
		if (success)
		{
			IsSceneLoaded = true;
			if (SignalOnSceneLoaded != null)
			{
				SignalOnSceneLoaded(CurrSceneName);
			}
			// False defers the fade out for this one load only, so the caller must call FadeOut.
			// The next load fades out automatically again.
			if (m_shoulFadeoutOnSceneLoaded)
			{
                Debug.LogFormat("[SceneControllerVRO] Loaded scene {0}".ColorTo("7a92ffff"), CurrSceneName);
                FadeOut();
			}
            else
            {
                Debug.LogFormat("[SceneControllerVRO] Loaded scene {0}, Waiting for manual FadeOut call".ColorTo("7a92ffff"), CurrSceneName);

                // Next scene will be already changed though!
                m_shoulFadeoutOnSceneLoaded = true;
			}
		}
		else
		{
			// Hide the loading overlay
			m_fadeDir = FadeDir.NONE;
			// On a failed load the overlay is dropped at once without a fade out, and
			// SignalOnSceneChanged is not raised.
			m_loadingIconCanvasGroup.alpha = 0f;
			m_container.SetActive(false);
		}

		// Start listening
		SceneManager.sceneLoaded -= _OnSceneLoaded;
		// Restored in both outcomes. Removing first avoids a double subscription.
		SceneManager.sceneLoaded += _OnSceneLoaded;

		// Clear out next scene
		m_nextScene = null;
		// On success this is already true here, whereas the ChangeScene path sets it only when the
		// fade out ends.
		HasSceneChanged = success;
	}
	
	/// <summary>
	/// Start fade in animation
	/// </summary>
	public void FadeIn()
	{
        Debug.Log("[SceneControllerVRO] Fading in".ColorTo("ffce00ff"));
        _SetupFadeIn();
	}
	
	/// <summary>
	/// Starts fade out animation
	/// </summary>
	public void FadeOut()
	{
        Debug.Log("[SceneControllerVRO] Fading out".ColorTo("ffce00ff"));
        _SetupFadeOut();
	}

    /// <summary>
    /// Called when a new scene is loaded by Unity
    /// </summary>
    private void _OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Unblocks the fade out step in Update, which waits for this flag.
		IsSceneLoaded = true;
		if(SignalOnSceneLoaded != null)
		{
            SignalOnSceneLoaded(scene.name);
        }
		if (m_shoulFadeoutOnSceneLoaded)
		{
            Debug.LogFormat("[SceneControllerVRO] Loaded scene {0}".ColorTo("7a92ffff"), scene.name);
            FadeOut();
		}
        else
        {
            Debug.LogFormat("[SceneControllerVRO] Loaded scene {0}, Waiting for manual FadeOut call".ColorTo("7a92ffff"), scene.name);

            // Next scene will be already changed though!
            m_shoulFadeoutOnSceneLoaded = true;
		}

		// Clear out next scene
		m_nextScene = null;
    }

	// Setup rest of animation for a fade in
	private void _SetupFadeIn()
	{
		// A repeat call while fading in keeps the running tweens instead of restarting them.
		if (this.IsFadingIn) {
			return;
		}
		// Read before m_fadeDir changes, since IsFadedIn requires FadeDir.NONE.
		bool isFadedIn = IsFadedIn;

		// If already fadedin, just finish the animation
		m_fadeDir = FadeDir.IN;
		if (!isFadedIn) {
			m_loadingIconCanvasGroup.alpha = 0;
		}

		// Set up move amount
		float halfWidth = m_moveTweenSetup.OrigExtent + Screen.width;
        float halfHeight = m_moveTweenSetup.OrigExtent + Screen.height;
        Vector2 originalPosLeft = new Vector2(-halfWidth, -halfHeight);
        Vector2 originalPosRight = new Vector2(halfWidth, halfHeight);

        // Move the Left image
        int numImages;
        float timeS;
        float delayS;
        numImages = m_imagesLeft.Length;
		timeS = m_moveTweenSetup.TimeS;
		delayS = m_moveTweenSetup.DelayS;
		// Runs from the last left image to the first, so the last one gets DelayS and the full
		// TimeS. The fade out runs forward, which reverses the stagger.
		for (int i = numImages - 1; i >=0; i--)
		{
			m_moveTweens[i].TweenPos(originalPosLeft, Vector3.zero, m_moveTweenSetup.TransitionFadeIn, timeS, delayS);
			delayS += m_moveTweenSetup.DelayBetweenLayers;
			timeS -= m_moveTweenSetup.DelayBetweenLayers;

			// Already faded in? Just go to the end of the tween and hide
			if (isFadedIn)
            {
                m_moveTweens[i].AdvanceToFinish(true);
			}
		}

        // Move the Right images
        int totalNumImages = numImages + m_imagesRight.Length;
		timeS = m_moveTweenSetup.TimeS;
		delayS = m_moveTweenSetup.DelayS;
		for (int i = totalNumImages - 1; i >= numImages; i--)
		{
			m_moveTweens[i].TweenPos(originalPosRight, Vector3.zero, m_moveTweenSetup.TransitionFadeIn, timeS, delayS);
			delayS += m_moveTweenSetup.DelayBetweenLayers;
			timeS -= m_moveTweenSetup.DelayBetweenLayers;

			// Already faded in? Just go to the end of the tween and hide
			if (isFadedIn)
            {
                m_moveTweens[i].AdvanceToFinish(true);
			}
		}

		// Show container
		m_container.SetActive(true);

        // Play sound
        if (!isFadedIn && SoundsManager.Instance != null)
        {
            // The sound plays only when the fade is actually animated.
            SoundsManager.Instance.TryPlaySound(SoundAction.whoosh);
        }
    }
	
	// Setup rest of animation for a fade out
	private void _SetupFadeOut()
	{
		if (this.IsFadingOut) {
			return;
		}
		// Read before m_fadeDir changes. Even when already faded out, m_fadeDir becomes OUT, so
		// Update still raises SignalOnSceneChanged, but only after IsSceneLoaded is true.
		bool isFadedOut = IsFadedOut;

		// If already fadedout, just finish the animation
		m_fadeDir = FadeDir.OUT;
		if (!isFadedOut) {
			m_loadingIconCanvasGroup.alpha = 1;
		}

		// Set up move amount
		float halfWidth = m_moveTweenSetup.OrigExtent + Screen.width;
        float halfHeight = m_moveTweenSetup.OrigExtent + Screen.height;
        Vector2 targetPosLeft = new Vector2(-halfWidth, -halfHeight);
        Vector2 targetPosRight = new Vector2(halfWidth, halfHeight);

        // Move the Left image
        int numImages;
        float timeS;
        float delayS;
        numImages = m_imagesLeft.Length;
		timeS = m_moveTweenSetup.TimeS;
		delayS = m_moveTweenSetup.DelayS;
		for (int i = 0; i < numImages; i++)
		{
			m_moveTweens[i].TweenPos(Vector3.zero, targetPosLeft, m_moveTweenSetup.TransitionFadeOut, timeS, delayS);
			delayS += m_moveTweenSetup.DelayBetweenLayers;
			timeS -= m_moveTweenSetup.DelayBetweenLayers;

			// Already faded out? Just go to the end of the tween and hide
			if (isFadedOut)
            {
                m_moveTweens[i].AdvanceToFinish(true);
			}
		}

        // Move the Right images
        int totalNumImages = numImages + m_imagesRight.Length;
		timeS = m_moveTweenSetup.TimeS;
		delayS = m_moveTweenSetup.DelayS;
		for (int i = numImages; i < totalNumImages; i++)
		{
			m_moveTweens[i].TweenPos(Vector3.zero, targetPosRight, m_moveTweenSetup.TransitionFadeOut, timeS, delayS);
			delayS += m_moveTweenSetup.DelayBetweenLayers;
			timeS -= m_moveTweenSetup.DelayBetweenLayers;

			// Already faded out? Just go to the end of the tween and hide
			if (isFadedOut)
            {
                m_moveTweens[i].AdvanceToFinish(true);
			}
		}

		// Show/Hide container
		m_container.SetActive(!isFadedOut);

        // Play sound
        if (!isFadedOut && SoundsManager.Instance != null)
        {
            SoundsManager.Instance.TryPlaySound(SoundAction.whooshReversed);
        }
    }
}
