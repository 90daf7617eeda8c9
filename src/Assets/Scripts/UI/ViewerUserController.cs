/*
 * Fills the viewer HUD with one player's position, distance, speed, wind, temperature, rank and
 * flag, and tracks a clicked opponent boat with a floating info panel. Init converts nautical
 * values to metric, with the factor 1.852, when the player preference asks for it. Boat clicks
 * arrive through the static OnBoatClicked event, which this component subscribes to only while
 * enabled. _OnBoatClicked sets targetTransform, and Update then moves otherBoatContainer to that
 * boat's screen position each frame, or hides it when that cannot be done. HideOtherBoatFlag parks
 * the panel off screen and clears the target.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;
using Controllers;
using GameSparks.Core;
using TMPro;

[SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
public class ViewerUserController : MonoBehaviour {

    [Header ("Basic info")]
    [SerializeField] Text         nickname;
    [SerializeField] Text         rank;
    [SerializeField] Image        flag;

    [Header("Positions info")]
    [SerializeField] Text         position;
    [SerializeField] Text         distanceRemaining;
    [SerializeField] Text         boatSpeed;
    [SerializeField] Text boatSpeedLabel;
    [SerializeField] Text         windSpeed;
    [SerializeField] Text windSpeedLabel;
    [SerializeField] Text         windAngle;
    [SerializeField] Text windAngleLabel;
    [SerializeField] Text         temperature;
    [SerializeField] Text         temperatureLabel;
    [SerializeField] DistanceCounter counter;

    [Header("Specific player info")]
    [SerializeField] GameObject   stealthContainer;
    [SerializeField] Text         stealthStatus;

    [Space, Header ("Other boat infos")]
    [SerializeField] RectTransform otherBoatContainer;
    [SerializeField] Text         otherBoatName;
    [SerializeField] Image        otherBoatFlag;
    [SerializeField] ViewerOtherBoatInfos otherBoatInfos;
    [SerializeField] GameObject optionsLayout;
    [SerializeField] Controllers.CameraSystem m_cameraSystem;

    private Transform targetTransform;

    /// <summary>
    /// This is a static event shared by every instance, so any code that invokes it reaches all
    /// enabled viewers at once.
    /// </summary>
    public static Action<Transform, Services.GameSparks.ResponseGetUserCard> OnBoatClicked;

    [SerializeField]
	private Constants.FlagResolution DefaultFlagResolution = Constants.FlagResolution.FR64;

    /// <summary>
    /// Defaults to nautical units when no player preferences are loaded.
    /// </summary>
    private bool IsUsingMetric { get { 
            bool isUsingMetric = false;
            if (PlayerPreferences.Current != null)
            {
                isUsingMetric = PlayerPreferences.Current.IsUsingMetric;
            }
            return isUsingMetric;
    } }

    /// <summary>
    /// The handler is subscribed here and removed in OnDisable, so a disabled viewer ignores
    /// clicks. Any leftover opponent panel is hidden on enable.
    /// </summary>
    private void OnEnable () {
        OnBoatClicked += this._OnBoatClicked;
        HideOtherBoatFlag();
	}

    private void OnDisable() {
        OnBoatClicked -= this._OnBoatClicked;
    }

    /// <summary>
    /// The rank text is cleared first, because for the local player it is only filled later by an
    /// asynchronous leaderboard reply.
    /// </summary>
    public void Init(PlayerViewerData player, DataWeather weather) {

		Localizator localizator = Game.Instance.Localizator;

		if (nickname != null) {
            nickname.text = player.displayName;
        }

        if (rank != null) {
            rank.text = string.Empty;
        }

        if (position) {
            position.text = VRStringUtils.CoordToString(player.coords.x, player.coords.y);
        }

        // Without a country the flag is hidden rather than left showing a previous player's flag.
        if (!string.IsNullOrEmpty(player.country)) {
            DownloadFlag(player.country, flag);
        } else if (flag != null) {
            flag.enabled = false;
        }

        // A NaN distance leaves the text empty. For example, 10 miles becomes 18.52 km in metric
        // mode and gets the Km unit key.
        var distRemainInMil = player.distToEnd;
        if (!float.IsNaN(distRemainInMil) && IsUsingMetric) {
            distRemainInMil *= 1.852f;
        }
        var distRemain = !float.IsNaN(distRemainInMil) ? VRStringUtils.FloatToString(distRemainInMil, 1, 2, false, true, false) + " " + Game.Instance.Localizator.GetLoc(IsUsingMetric ? "vro.app.general.Km" : "vro.app.general.Mille") : string.Empty;
        if (distanceRemaining != null)
        {
            distanceRemaining.text = distRemain;
        }

        if (boatSpeed != null)
        {
            // In metric mode 12 knots is shown as 22.224 before formatting, with the Kmh unit
            // label in place of the knots one.
            boatSpeed.text = VRStringUtils.FloatToString((IsUsingMetric ? player.speedKnt * 1.852f : player.speedKnt), 1 , 1);
            if (boatSpeedLabel != null)
            {
                boatSpeedLabel.text = (IsUsingMetric ? 
                    localizator.GetLoc("vro.app.general.Kmh") : localizator.GetLoc("vro.app.general.Nds"));
            }
        }

        if (windSpeed != null)
        {
            windSpeed.text = VRStringUtils.FloatToString(IsUsingMetric ? player.tws * 1.852f : player.tws, 1, 1);
            if (windSpeedLabel != null)
            {
                windSpeedLabel.text = (IsUsingMetric ? localizator.GetLoc("vro.app.general.Kmh") : localizator.GetLoc("vro.app.general.Nds"));
            }
        }
        if (windAngle != null) {
            windAngle.text = VRStringUtils.FloatToString(player.twa, 0, 1, false, false, true) + "°";
            if (windAngleLabel != null)
            {
                // The sign of the wind angle picks the side label: negative values use the Babord
                // key, and zero or positive values use the Tribord key.
                windAngleLabel.text = player.twa < 0 ? localizator.GetLoc("vro.app.general.BabordAbbrev") : localizator.GetLoc("vro.app.general.TribordAbbrev");
            }
        }
        if (counter != null) {
            counter.Setup(player.distFromStart, player.speedKnt, IsUsingMetric);
        }
        if (temperature != null) {
            // The temperature is written as a bare number, since no unit conversion or label is
            // applied here.
            temperature.text = VRStringUtils.FloatToString(weather.temperature.value, 1, 1);
        }

        if (rank != null) {
            // The local player's rank is requested from the world leaderboard for this race and
            // leg. The callback checks the Text again because the reply can arrive after it has
            // been destroyed.
            if (player.isMe) {
                Game.Instance.GameSparksManager.GetLeaderboardRank((response) => {
                    if (rank != null) {
                        rank.text = VRStringUtils.FormatRank(response.me.rank, Game.Instance.Localizator, null, null, null, true);
                    }
                }, new Services.GameSparks.LeaderboardFilter(player.raceId, player.legNum, Services.GameSparks.LeaderboardPartition.world, "0"));
            } else {
                // A rank of zero or below is treated as unknown and shown as "-".
                if (player.rank > 0)
                {
                    rank.text = VRStringUtils.FormatRank(player.rank, Game.Instance.Localizator, null, null, null, true);
                }
                else
                {
                    rank.text = "-";
                }
            }
        }
    }

    /// <summary>
    /// The image stays hidden until the texture arrives. The URL is built from the base path, the
    /// resolution enum's integer value and the upper-cased country code with ".png". This method
    /// also serves as the flag callback for otherBoatInfos.
    /// </summary>
    private void DownloadFlag(string country, Image updatedImage)
    {
        if (updatedImage != null) {

            updatedImage.enabled = false;
            if (country != null)
            {
                string fullURL = Constants.REMOTE_FLAGS_BASE_IMG_URL + "/" + (int)DefaultFlagResolution + "/" + country.ToUpper() + ".png";
                StartCoroutine(ImageUtils.LoadImage(fullURL, (texture) =>
                {
                    ImageUtils.SetTextureToImage(texture, updatedImage);
                }));
            }
        }
    }

    private void _OnBoatClicked(Transform boatTransform, Services.GameSparks.ResponseGetUserCard boatCard)
    {
        if (otherBoatInfos == null) {
            this.targetTransform = null;
            return;
        }
        // A null card or transform hides the panel.
        if (boatCard == null || boatTransform == null)
        {
            this.HideOtherBoatFlag();
            return;
        }

        if (otherBoatInfos != null) {
            // Clicking the boat that is already tracked toggles the panel off.
            if (this.targetTransform == boatTransform) {
                HideOtherBoatFlag();
            } else {
                // The target is only set when a container exists, because Update would otherwise
                // move a missing container.
                this.targetTransform = otherBoatContainer != null ? boatTransform : null;
                otherBoatInfos.Setup(boatCard, DownloadFlag);
            }
        }
    }

    /// <summary>
    /// The method returns early while the target is in front of the active camera. Every other path
    /// falls through to the hide call, which also clears the target.
    /// </summary>
    private void Update()
    {
        if (this.targetTransform != null) {

            var availableCamera = this.m_cameraSystem.activeCamera;
            if (availableCamera != null) {
                var actCam = availableCamera.GetComponent<Camera>();

                if (actCam != null) {
                    var screenPos = actCam.WorldToScreenPoint(targetTransform.position);

                    // Si le point est derriere la camera, afficher le sous-titre dans le HUD n'a pas de sens
                    if (screenPos.z >= 0) {
                        // The depth is dropped so that only the screen x and y are applied to the
                        // panel's position.
                        screenPos.z = 0;
                        this.otherBoatContainer.position = screenPos;
                        return;
                    }
                }
            }
        }
        this.HideOtherBoatFlag();
    }

    void HideOtherBoatFlag()
    {
        this.targetTransform = null;
        if (otherBoatContainer != null) {
            // Moving the panel far to the left hides it without deactivating the object.
            this.otherBoatContainer.position = new Vector3(-1000, 0, 0);
        }
        if (this.otherBoatInfos != null) {
            this.otherBoatInfos.Disable();
        }
    }

    /// <summary>
    /// Besides invoking the fleet toggle with -1, this clears the tracked boat and hides its panel.
    /// </summary>
    public void ToggleFleet(){
        Fleet.OnToggleFleet.Invoke(-1);
        this.HideOtherBoatFlag();
    }
}
