/*
 * Drives a map radar that, when toggled, grows or shrinks the boat displays of nearby opponents in
 * order of distance. Awake caches the radar's transform, scale, animator, the MapDisplayGrid, the
 * local player and four boat containers. Every frame, Update rescales the radar to the grid zoom
 * and resolution multiplier. Once TargetCoord is set, Update also keeps the radar pinned to that
 * coordinate. ToggleFleet sets the animator flag and runs FleetAnimation, which paces boats
 * against the growing or shrinking radius. Afterwards it waits for tweens and the animator, hides
 * containers, removes flagged players and has the race manager resort and refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoatRadarActivated : MonoBehaviour {
    #region PublicVar
    [SerializeField]
    [Range(0.0f, 1.0f)]
    public float zoomOnActivation = 0.16f;
    #endregion

    #region PrivateVar
    private Animator radarAnimator;
    [SerializeField]
    private Transform boatActivator;
    [SerializeField]
    private float radiusInMiles;
    [SerializeField]
    private GameObject m_otherBoatsContainer;
    [SerializeField]
    private GameObject m_friendsBoatsContainer;
    [SerializeField]
    private GameObject m_ghostBoatsContainer;
    [SerializeField]
    private GameObject m_nearBoatsContainer;
    /// <summary>
    /// Holds the list obtained from NearPlayers; FleetAnimation sorts it and removes entries from
    /// its end as boats are handled.
    /// </summary>
    List<PlayerOpponent> nearFleet;
    float previousZoom;
    Vector3 originalScale;
    MapDisplayGrid grid;
    Transform radarTransform;
    PlayerMe me;
    RaceCourseDisplayManager raceManager;
    /// <summary>
    /// Reference zoom in the scale formula: a ZoomPercent equal to twice this value gives the
    /// original scale times the resolution multiplier.
    /// </summary>
    [SerializeField]
    private float zoomRef = 26f;

    #endregion

    #region PrivateVar
    /// <summary>
    /// NaN means no target yet, so Update leaves the position alone.
    /// </summary>
    private Vector2 m_targetCoord = new Vector2(float.NaN, float.NaN);
    /// <summary>
    /// NaN forces the next Update to rescale; closing sets it back to NaN so the scale is
    /// recomputed.
    /// </summary>
    private float m_previousRatioMultiplier = float.NaN;
    #endregion

    #region PublicAccessor
    /// <summary>
    /// Setting moves the radar at once instead of waiting for Update.
    /// </summary>
    public Vector2 TargetCoord {
        set {
            m_targetCoord = value;
            _UpdatePosition();
        }
        get {
            return m_targetCoord;
        }
    }
    #endregion

    #region MonoBehaviourFunctions
    /// <summary>
    /// me stays null when Game.Instance is missing, yet GetRadarRadiusInMiles reads
    /// me.BoatGameObject.
    /// </summary>
    void Awake() {

        radarTransform = GetComponent<Transform>();
        originalScale = radarTransform.localScale;
        grid = FindObjectOfType<MapDisplayGrid>();
        radarAnimator = GetComponent<Animator>();

        if (Game.Instance != null) {
            me = Game.Instance.PlayersManager.Me;
        }

        _RetreiveBoatsContainers();
    }

    /// <summary>
    /// Deactivating the object stops its coroutines, so the near-fleet button is re-enabled here as
    /// well as at the end of FleetAnimation.
    /// </summary>
    private void OnDisable() {
        if (BtnNearFleet.Instance != null) {
            BtnNearFleet.Instance.IsEnabled = true;
        }
    }

    void Update() {
        // Update the size of the radar if zoom change
        if (previousZoom != grid.ZoomPercent || m_previousRatioMultiplier != grid.ResolutionRatioMultiplier) {
            // The assignment inside the expression records the multiplier used. Example: original
            // scale 1, ZoomPercent 52, zoomRef 26, multiplier 2 gives 52 / 26 / 2 * 2 = 2.
            Vector3 scale = (originalScale * grid.ZoomPercent / zoomRef / 2f) * (m_previousRatioMultiplier = grid.ResolutionRatioMultiplier);
            radarTransform.localScale = scale;
            previousZoom = grid.ZoomPercent;
        }

        // No coord set
        if (float.IsNaN(m_targetCoord.y) || float.IsNaN(m_targetCoord.x)) {
            return;
        }

        _UpdatePosition();
    }
    #endregion
    #region PrivateFunctions
    private void _UpdatePosition() {
        Vector3 position = transform.position;
        // The y component is passed before x; the current height is kept and the grid's
        // WorldOffset is added.
        transform.position = grid.GetWorldPos3DFromCoord(m_targetCoord.y, m_targetCoord.x, position.y, true) + grid.WorldOffset;
    }

    /// <summary>
    /// Measures the activator sprite's bounds extents along world right and forward from the
    /// player's boat. It converts both end points to coordinates through the grid and averages the
    /// player's distance to each, e.g. 3 and 5 give 4. It returns 0 when the activator is missing
    /// or inactive. The rays are only debug drawing.
    /// </summary>
    private float GetRadarRadiusInMiles() {
        Vector3 origin = me.BoatGameObject.transform.position;
        if (boatActivator != null && boatActivator.gameObject.activeInHierarchy) {
            Bounds boatActivatorBounds = boatActivator.gameObject.GetComponent<SpriteRenderer>().bounds;
            Debug.DrawRay(origin, Vector3.right * boatActivatorBounds.extents.x, Color.red);
            Debug.DrawRay(origin, -Vector3.right * boatActivatorBounds.extents.x, Color.red);
            Debug.DrawRay(origin, Vector3.forward * boatActivatorBounds.extents.z, Color.green);
            Debug.DrawRay(origin, -Vector3.forward * boatActivatorBounds.extents.z, Color.green);
            Vector3 destinationRightSide = origin + Vector3.right * boatActivatorBounds.extents.x;
            Vector3 destinationFrontSide = origin + Vector3.forward * boatActivatorBounds.extents.z;
            Vector2 vMiles = grid.GetCoordFromWorldPosVec2(destinationRightSide.x, destinationRightSide.z);
            Vector2 hMiles = grid.GetCoordFromWorldPosVec2(destinationFrontSide.x, destinationFrontSide.z);
            float xDist = SailUtils.DistanceBetweenUsers(me, vMiles);
            float yDist = SailUtils.DistanceBetweenUsers(me, hMiles);
            return (xDist + yDist) / 2;
        }

        return 0f;
    }
    #endregion

    #region PublicFunctions
    public void ToggleFleet(bool active, RaceCourseDisplayManager raceManager) {
        this.raceManager = raceManager;
        if (radarAnimator != null) {
            radarAnimator.SetBool("isActive", active);
        }
        StopCoroutine("FleetAnimation");
        StartCoroutine(FleetAnimation(active));


    }

    IEnumerator FleetAnimation(bool isExpanding) {
        if (isExpanding) {
            m_nearBoatsContainer.SetActive(true);

            if (ToggleBoatsVisibility.Instance != null) {
                ToggleBoatsVisibility.Instance.IsEnabled = false;
            }
        }

        // Waits until the end of the frame before making sure the radar object itself is active.
        yield return new WaitForEndOfFrame();

        if (isExpanding && !gameObject.activeInHierarchy) {
            gameObject.SetActive(isExpanding);
        }

        nearFleet = Game.Instance.PlayersManager.NearPlayers;

        if (isExpanding) {
            // Opening sorts by descending distance so the nearest boat sits at the end, where
            // processing starts. Closing sorts ascending so the farthest goes first. Differences
            // are scaled by 100 and truncated, so boats within 0.01 of each other compare equal,
            // e.g. 0.004 gives 0.
            nearFleet.Sort(delegate (PlayerOpponent p1, PlayerOpponent p2) {
                return (int)((p2.BoatState.distFromPlayer - p1.BoatState.distFromPlayer) * 100);
            });
        }
        else {
            nearFleet.Sort(delegate (PlayerOpponent p1, PlayerOpponent p2) {
                return (int)((p1.BoatState.distFromPlayer - p2.BoatState.distFromPlayer) * 100);
            });
        }

        int nbBoat = nearFleet.Count;


        BoatDisplay boatDisplay = null;
        var idsToRemove = new List<string>();

        // Each pass re-measures the radius as the radar animates, then pops boats off the end
        // while they pass the radius test. It stops at the first that fails and waits a frame. The
        // loop only ends once every boat has been handled, so it keeps polling each frame until
        // the radius reaches the last one.
        do {
            radiusInMiles = GetRadarRadiusInMiles();

            // The count check comes first because IsBoatInRadius indexes the last element.
            while (nbBoat > 0 && IsBoatInRadius(isExpanding, nbBoat, out PlayerOpponent currentBoat)) {

                boatDisplay = raceManager.GetBoatDisplayByPlayerId(currentBoat.BoatState._id.user_id);

                if (boatDisplay != null) {
                    if (!isExpanding) {


                        boatDisplay.ScaleDown();

                        // On closing, a boat whose player exists and cannot be removed by the
                        // radar goes back to the friends container (followee or team), the ghost
                        // container, or the other container, on the Boats layer. Any other boat is
                        // queued for removal.
                        PlayerBase isoPlayer = Game.Instance != null && Game.Instance.PlayersManager != null ? Game.Instance.PlayersManager.GetById(currentBoat.Id) : null;

                        if (isoPlayer != null && !isoPlayer.CanBeRemovedByRadar) {
                            boatDisplay.IsInArrowMode = false;
                            if (isoPlayer.IsFollowee || isoPlayer.IsTeam) {
                                boatDisplay.transform.SetParent(m_friendsBoatsContainer.transform, false);
                            } else if (isoPlayer.PlayerType == PlayerType.Ghost) {
                                boatDisplay.transform.SetParent(m_ghostBoatsContainer.transform, false);
                            } else {
                                boatDisplay.transform.SetParent(m_otherBoatsContainer.transform, false);
                            }
                            boatDisplay.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Boats"));
                        } else {
                            idsToRemove.Add(currentBoat.BoatState._id.user_id);
                        }

                    } else {
                        boatDisplay.ScaleUp();
                    }
                }
                // The boat is dropped from the list even when no display was found for it, so the
                // loop always advances.
                nearFleet.RemoveAt(nbBoat - 1);
                nbBoat = nearFleet.Count;
            }

            yield return new WaitForEndOfFrame();

            nbBoat = nearFleet.Count;
        } while (nbBoat > 0);

        // boatDisplay is the last one handled; waiting its tween duration once lets the final
        // scale tween play out.
        if (boatDisplay != null) {
            yield return new WaitForSeconds(isExpanding ? boatDisplay.scaleUpTweenDuration : boatDisplay.scaleDownTweenDuration);
        }

        if (isExpanding) {
            m_otherBoatsContainer.SetActive(false);
            m_friendsBoatsContainer.SetActive(false);
            m_ghostBoatsContainer.SetActive(false);
        } else {
            m_nearBoatsContainer.SetActive(false);
            if (ToggleBoatsVisibility.Instance != null) {
                ToggleBoatsVisibility.Instance.IsEnabled = true;
            }
        }

        // Skips a frame, then waits until layer 0 is out of any transition and in a state tagged
        // Idle.
        yield return null;

        if (radarAnimator != null) {
            yield return new WaitUntil(() => !radarAnimator.IsInTransition(0));
            yield return new WaitUntil(() => radarAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Idle"));
        }

        if (!isExpanding) {
            // Remove the players flagged while closing :
            if (Game.Instance != null && Game.Instance.PlayersManager != null) {
                // Flagged players are removed only after the closing animation has settled.
                Game.Instance.PlayersManager.RemovePlayers(true, idsToRemove.ToArray());
            }

            //We force the re-evaluation of the SetScale on close, because if we zoom/dezoom during the wait between the opening and the closing for example it won't be updated
            m_previousRatioMultiplier = float.NaN;
        }

        // The race manager resorts and refreshes its boats after they have been moved between
        // containers.
        raceManager.SortCurrentBoats();
        raceManager.Update();

        if (BtnNearFleet.Instance != null) {
            BtnNearFleet.Instance.IsEnabled = true;
        }
    }

    /// <summary>
    /// Checks the last element and returns it through currentBoat. Opening needs a distance
    /// strictly below the radius, closing strictly above; at radius 0 no boat passes on opening and
    /// every boat with a positive distance passes on closing.
    /// </summary>
    private bool IsBoatInRadius(bool isExpanding, int nbBoat, out PlayerOpponent currentBoat) {
        if (isExpanding) {
            return (currentBoat = nearFleet[nbBoat - 1]).BoatState.distFromPlayer < radiusInMiles;
        }
        return (currentBoat = nearFleet[nbBoat - 1]).BoatState.distFromPlayer > radiusInMiles;
    }

    /// <summary>
    /// FindGameObjectWithTag only returns active objects. Any container not found this way is
    /// searched for among the direct children of the object tagged Boats, and stays null if absent
    /// there too.
    /// </summary>
    private void _RetreiveBoatsContainers() {
        m_otherBoatsContainer = GameObject.FindGameObjectWithTag("OtherBoatsContainer");
        m_friendsBoatsContainer = GameObject.FindGameObjectWithTag("FriendsBoatsContainer");
        m_ghostBoatsContainer = GameObject.FindGameObjectWithTag("GhostBoatsContainer");
        m_nearBoatsContainer = GameObject.FindGameObjectWithTag("NearBoatsContainer");
        var raceManagerGO = GameObject.FindGameObjectWithTag("Boats");
        var raceChildCount = raceManagerGO != null ? raceManagerGO.transform.childCount : 0;
        if (m_otherBoatsContainer == null) {
            for (int i = 0; i < raceChildCount; i++) {
                if (raceManagerGO.transform.GetChild(i).tag == "OtherBoatsContainer") {
                    m_otherBoatsContainer = raceManagerGO.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        if (m_friendsBoatsContainer == null) {
            for (int i = 0; i < raceChildCount; i++) {
                if (raceManagerGO.transform.GetChild(i).tag == "FriendsBoatsContainer") {
                    m_friendsBoatsContainer = raceManagerGO.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        if (m_ghostBoatsContainer == null) {
            for (int i = 0; i < raceChildCount; i++) {
                if (raceManagerGO.transform.GetChild(i).tag == "GhostBoatsContainer") {
                    m_ghostBoatsContainer = raceManagerGO.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        if (m_nearBoatsContainer == null) {
            for (int i = 0; i < raceChildCount; i++) {
                if (raceManagerGO.transform.GetChild(i).tag == "NearBoatsContainer") {
                    m_nearBoatsContainer = raceManagerGO.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
    }
    #endregion
}
