/*
 * Drives a level-progress bar from a fractional level value: the integer part is the level and the
 * fractional part is the progress within it. Init takes a VSRProgress, writes the rank and points
 * texts, and sets current and target to the same value. Update then eases currentPercentage toward
 * targetPercentage with SmoothDamp. Each step goes through UpdateSlider, which draws the fraction
 * and calls UpdateLevelDisplay to refresh the level text, the sprite and the max-level objects.
 * Awake builds the sprite dictionary that the display reads, and the localization event re-runs
 * Init with the stored progress.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SliderHelper : MonoBehaviour
{
    [Header("Slider bar"), SerializeField]
    private Image sliderImage;
    [SerializeField]
    private Vector2 sliderImageRange = new Vector2(0.0f, 0.0f);

    [Header("Level display"), SerializeField]
    private Image levelImage;
    [SerializeField]
    private Sprite[] levelSprites;
    [SerializeField]
    private Text currentLevel;
    [SerializeField]
    private Text currentNextLevel;
    [SerializeField]
    private Text currentNextLevelCopy;
    [SerializeField]
    private int currentIntLevel;
    /// <summary>
    /// Set in Awake to the highest sprite level, then replaced by the server's maximum in Init when
    /// a Game instance exists.
    /// </summary>
    [SerializeField]
    private int maxIntLevel;
    [Header("Smooth params"), SerializeField]
    private float smoothTime = 1.2f;
    [SerializeField]
    private float maxSpeed = 80.0f;
    [Header("Max level display"), SerializeField]
    private GameObject[] hideOnMaxLevel;
    [SerializeField]
    private GameObject[] showOnMaxLevel;
    [Header("Rank display"), SerializeField]
    private Text currentRank;

    private float currentVelocity;
    private float targetPercentage;
    private Dictionary<int, Sprite> levelSpritesDic;
    /// <summary>
    /// Gap below which Update stops easing and snaps to the target.
    /// </summary>
    private float percentageDelta = 0.005f;
    /// <summary>
    /// Starts negative so UpdateSlider ignores it until a target is set.
    /// </summary>
    private float currentPercentage = -1.0f;
    private bool targetReached;
    /// <summary>
    /// Starts at -1 so the first non-negative level always refreshes the display.
    /// </summary>
    private int previousIntLevel = -1;

    private RectTransform _sliderTransform;
    private RectTransform sliderTransform
    {
        get
        {
            if (_sliderTransform == null && sliderImage != null)
            {
                _sliderTransform = sliderImage.GetComponent<RectTransform>();
            }
            return _sliderTransform;
        }
    }

    private VSRProgress stroredVsrProgress;

    void Awake()
    {
        levelSpritesDic = new Dictionary<int, Sprite>();
        if (levelSprites != null)
        {
            // Example: sprites [a, null, b] give keys 1 and 2 and a maxIntLevel of 2; the
            // post-increment stores the key just used.
            int nbLevels = 1;
            foreach(Sprite sprite in levelSprites)
            {
                if(sprite != null)
                {
                    levelSpritesDic.Add(nbLevels, sprite);
                    maxIntLevel = (nbLevels++);
                }
            }
        }
    }

    void Start()
    {
        Localizator.OnLocalizationLoaded += OnLocalizationLoaded;
    }

    public void Init(VSRProgress vsrProgress)
    {
        stroredVsrProgress = vsrProgress;

        if (Game.Instance != null)
        {
            maxIntLevel = Game.ServerSettings.maxVsrLevel;
        }

        // Start and target are the same, so the next Update finds no gap and snaps straight to the
        // level instead of animating.
        SetNewTarget(vsrProgress.FloatLevel, vsrProgress.FloatLevel);
        if (currentRank != null)
        {
            currentRank.text = VRStringUtils.FormatRank(vsrProgress.rank, Game.Instance.Localizator, showUnderRankName: true);
        }

        Localizator loc = Game.Instance.Localizator;
        if (currentNextLevel != null)
        {
            // A zero or negative requirement clears both texts rather than showing a ratio.
            if (vsrProgress.PointsForNextLevel > 0)
            {
                currentNextLevel.text = string.Format("{0} / {1}", VRStringUtils.FormatLong(vsrProgress.points), VRStringUtils.FormatLong(vsrProgress.PointsForNextLevel));
                if (currentNextLevelCopy != null)
                {
                    currentNextLevelCopy.text = currentNextLevel.text;
                }
            }
            else
            {
                currentNextLevel.text = string.Empty;
                if (currentNextLevelCopy != null)
                {
                    currentNextLevelCopy.text = string.Empty;
                }
            }
        }
    }

    private void OnLocalizationLoaded()
    {
        // Rebuilds the localized rank text from the progress saved by the last Init.
        Init(stroredVsrProgress);
    }

    // Unhook localization callback
    void OnDestroy()
    {
        Localizator.OnLocalizationLoaded -= OnLocalizationLoaded;
    }

    private void OnVSRRankRetrieved(Services.GameSparks.ResponseGetVSRRank obj)
    {
        Debug.LogWarning("VSR::: " + obj);
    }

    public void SetHardPercentage(float percentage)
    {
        // UpdateLevelDisplay reads the field currentPercentage, not this argument, so the level
        // text and sprite follow the new value only on the next Update, which snaps because
        // current and target are equal.
        UpdateSlider(percentage);
        SetNewTarget(percentage, percentage);
    }


    private void SetNewTarget(float currentValue, float targetValue)
    {
        currentPercentage = currentValue;
        targetPercentage = targetValue;
        targetReached = false;
        currentVelocity = 0.0f;
    }

    private void UpdateSlider(float newValue)
    {
        // Negative values, such as the initial -1, leave both the bar and the level display
        // untouched.
        if (newValue >= 0.0f)
        {
            // Keeps only the progress within the level, e.g. 3.4 becomes 0.4.
            if (newValue > 1.0f)
            {
                newValue %= 1.0f;
            }

            if (newValue == 1.0f)
            {
                newValue = 0.0f;
            }

            if (sliderImage != null)
            {
                if (sliderImage.type == Image.Type.Filled)
                {
                    // Example: a range of (0, 1) and a value of 0.4 give a fillAmount of 0.4.
                    float currValue = Mathf.Lerp(sliderImageRange.x, sliderImageRange.y, newValue);
                    sliderImage.fillAmount = currValue;
                }
                else
                {
                    float currValue = Mathf.Lerp(sliderImageRange.x, sliderImageRange.y, newValue);
                    // Here the range is a width, so a range of (0, 300) and a value of 0.4 give
                    // 120.
                    sliderTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, currValue);
                }
            }
            UpdateLevelDisplay();
        }
    }

    private void UpdateLevelDisplay()
    {
        // Example: 3.4 gives level 3.
        currentIntLevel = Mathf.FloorToInt(currentPercentage);

        // Skips the work while the level has not changed, which is the case on most frames during
        // easing.
        if (previousIntLevel == currentIntLevel)
        {
            return;
        }

        if (currentLevel != null)
        {
            currentLevel.text = currentIntLevel.ToString();
        }

        if (levelImage != null && levelSpritesDic.Count > 0)
        {
            // Display the proper sprite, or the closest one
            if (levelSpritesDic.ContainsKey(currentIntLevel))
            {
                levelImage.sprite = levelSpritesDic[currentIntLevel];
            }
            else if (currentIntLevel > levelSpritesDic.Count)
            {
                // Levels above the last sprite reuse it; keys run contiguously from 1 to Count, so
                // key Count exists.
                levelImage.sprite = levelSpritesDic[levelSpritesDic.Count];
            }
            else
            {
                // The remaining case is a level below 1, which shows the first sprite.
                levelImage.sprite = levelSpritesDic[1];
            }
        }

        // Max level handling: hide/display given gameobjects
        bool isMaxLevel = (currentIntLevel >= maxIntLevel);
        // The objects toggle once the level reaches maxIntLevel; e.g. level 10 with a maximum of
        // 10 hides the first list and shows the second.
        if (hideOnMaxLevel != null)
        {
            foreach (GameObject go in hideOnMaxLevel)
            {
                go.SetActive(!isMaxLevel);
            }
        }

        if (showOnMaxLevel != null)
        {
            foreach (GameObject go in showOnMaxLevel)
            {
                go.SetActive(isMaxLevel);
            }
        }

        previousIntLevel = currentIntLevel;
    }


    // Update is called once per frame
    void Update()
    {
        if (!targetReached)
        {
            if (Mathf.Abs(targetPercentage - currentPercentage) > percentageDelta)
            {
                // maxSpeed caps the rate of change in levels per second, and smoothTime sets
                // roughly how long the approach takes; the velocity carries over between frames in
                // currentVelocity and is reset by SetNewTarget.
                currentPercentage = Mathf.SmoothDamp(currentPercentage, targetPercentage, ref currentVelocity, smoothTime, maxSpeed);
                UpdateSlider(currentPercentage);
            }
            else
            {
                targetReached = true;
                // Snapping removes the leftover gap so the final draw uses the exact target, and
                // targetReached stops further work until SetNewTarget is called again.
                currentPercentage = targetPercentage;
                UpdateSlider(targetPercentage);
            }
        }
    }
}
