/*
 * Computes a boat's speed over ground from a polar table and projects positions forward in time.
 * GetBoatPolar finds the polar for an id in the in-memory copy on Game.Instance.VPPDataManager,
 * then in local storage, then from the server, comparing timestamps with
 * ServerSettings.lastPolarUpdate, and fires the stored callback once a polar is set or the fetch
 * has failed. Speed queries convert km/h to knots, interpolate the sail's speed grid over wind
 * speed and wind angle, then apply the foil, hull, manoeuvre penalty and global ratios. BoatPolar
 * must be loaded before any speed query; GetVPPSpeedKnots returns NaN while it is null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VPPDataManager : MonoBehaviour {
    public BoatPolar BoatPolar;
    /// <summary>
    /// Holds a single callback; OnGetPolarData invokes whatever is stored here when the response
    /// arrives.
    /// </summary>
    private Action polarCallback;

    public void GetBoatPolar(Action _callback, int polar_id) {
        polarCallback = _callback;
        long lastUpdate = Game.ServerSettings.lastPolarUpdate;

        bool loadLocal = false;
        BoatPolar _lPolar = null;

        // try loading from pool
        if (Game.Instance.VPPDataManager.BoatPolar != null && Game.Instance.VPPDataManager.BoatPolar._id == polar_id && Game.Instance.VPPDataManager.BoatPolar.timeStamp == lastUpdate) {
            _lPolar = Game.Instance.VPPDataManager.BoatPolar;
            loadLocal = true;
        }

        if (!loadLocal) {
            // try loading from disk
            _lPolar = Game.Instance.LocalStorage.LoadObject<BoatPolar>("boatPolar"+polar_id, null);

            if (_lPolar != null) {
                loadLocal = true;
            }
        }

        if (loadLocal) { // local object up to date
            // A copy from disk with an older timestamp is discarded in favour of a server fetch.
            if (_lPolar.timeStamp == lastUpdate) {
                Game.Instance.VPPDataManager.BoatPolar = _lPolar;
                
                polarCallback();
            }
            else { // local object is not up to date
                Game.Instance.GameSparksManager.GetPolar(OnGetPolarData, polar_id);
            }
        }
        else { // local object not found
            Game.Instance.GameSparksManager.GetPolar(OnGetPolarData, polar_id);
        }
    }

    private void OnGetPolarData(Services.GameSparks.ResponseGetPolar response) {
        BoatPolar polar = response.data;

        // Errors are only logged; the callback still runs at the end, so callers must check
        // BoatPolar themselves.
        if (response.HasGSErrors) {
            Debug.LogError("[OnGetPolarData] HasGSErrors :" + response.GSErrors.JSON);
        }
        if (response.HasRCError) {
            Debug.LogError("[OnGetPolarData] HasRCError :" + response.RCError.Message);
        }
        // Only a polar with a non-negative id is kept and saved; otherwise the previous BoatPolar
        // stays in place.
        if (polar != null && polar._id >= 0) {
            Game.Instance.VPPDataManager.BoatPolar = polar;
            Game.Instance.LocalStorage.SaveObject<BoatPolar>(polar, "boatPolar"+polar._id);
        }
        else {
            Debug.LogWarning("[OnGetPolarData] BoatPolar recieved is null");
        }
        polarCallback();
    }

    /// <summary>
    /// Return SOG in knt
    /// </summary>
    public float GetVPPSpeedKnots(int sailId, float windSpeedKmh, float windDirection, float boatHeading, bool tacking = false, bool gybing = false, bool sailChange = false) {
        return GetVPPSpeedKnots(sailId, windSpeedKmh, SailUtils.GetTWA180(windDirection, boatHeading), tacking, gybing, sailChange);
    }

    /// <summary>
    /// Return SOG in knt
    /// </summary>
    public float GetVPPSpeedKnots(int sailId, float windSpeedKmh, float twa, bool tacking = false, bool gybing = false, bool sailChange = false) {

        // Convert geniakA to staySail, it has the same speeding properties
        if (sailId > 10) { sailId = sailId - 10; }

        // Ids above 10 are first shifted down by 10, so 13 is read as 3 while 10 and 20 both give
        // NaN.
        if (sailId == 10 || BoatPolar == null)
            return float.NaN;

        // Divides by 1.852 km per nautical mile, so 37.04 km/h becomes 20 knots.
        return _CalculateSpeedKnots(windSpeedKmh / 1.852f, twa, sailId, tacking, gybing, sailChange);
    }

    /// <summary>
    /// Return the new pos (lat&lon) of the boat after the given delay
    /// </summary>
    public Vector2 GetProjectionForWindForecast(int sailId, float windSpeedKmh, float windDirectionDegrees, Vector2 origPosition, float delayHours, float boatHeading, bool tacking = false, bool gybing = false, bool sailChange = false) {
        // The sign of this angle does not matter, as _CalculateSpeedKnots takes its absolute
        // value.
        float twa = SailUtils.GetTWA180(windDirectionDegrees, boatHeading);
        float speed = GetVPPSpeedKnots(sailId, windSpeedKmh, twa, tacking, gybing, sailChange);
        return _CalculatePosition(origPosition, boatHeading, speed, delayHours);
    }

    private Vector2 _CalculatePosition(Vector2 origPosition, float boatHeading, float speedKnots, float delayHours) {
        // Distance in miles is knots times hours: 10 knots for 0.5 hours moves 5 miles along the
        // heading.
        return SailUtils.GetNextCoordFromMilesApprox(origPosition, boatHeading, speedKnots * delayHours);
    }

    /// <summary>
    /// Same model as _CalculateSpeedKnots but with options passed in: optionSail scales the base
    /// speed and optionMult scales the foil and hull ratios; wind speed is used as given, with no
    /// penalties and no global ratio.
    /// </summary>
    public float CalculateSpeedKnotsFake(int sailId, float tws, float twa, bool foil, bool hull, float optionSail, float optionMult) { 
        if (twa < 0) {
            twa = -twa;
        }

        float speed = _GetSpeed(sailId, tws, twa) * optionSail;
        if (foil) { // Voile d'eau

            float twaMerge = BoatPolar.foil.twaMerge;
            float twsMerge = BoatPolar.foil.twsMerge;

            // Each factor is 1 inside [min, max] and falls linearly to 0 over twaMerge outside it;
            // with twaMin 70 and twaMerge 10, twa 65 gives (65-70+10)/10 = 0.5.
            float val_twa = Mathf.Min(1, Mathf.Max(0, ( twa - BoatPolar.foil.twaMin + twaMerge) / twaMerge)) * 
                            Mathf.Min(1, Mathf.Max(0, (-twa + BoatPolar.foil.twaMax + twaMerge) / twaMerge));
            float val_tws = Mathf.Min(1, Mathf.Max(0, ( tws - BoatPolar.foil.twsMin + twsMerge) / twsMerge)) * 
                            Mathf.Min(1, Mathf.Max(0, (-tws + BoatPolar.foil.twsMax + twsMerge) / twsMerge));
            // Full foil ratio where both factors are 1, no change where either is 0, and a linear
            // blend in between.
            speed *= 1 + val_twa * val_tws * (BoatPolar.foil.speedRatio * optionMult - 1);
        }
        if (hull) { // Hydroptère
            speed *= BoatPolar.hull.speedRatio * optionMult;
        }
        return speed;
    }

    private float _CalculateSpeedKnots(float tws, float twa, int sailId, bool tacking, bool gybing, bool sailChange) { 
        
        if (twa < 0) {
            twa = -twa;
        }

        float speed = _GetSpeed(sailId, tws, twa);

		if (Game.Instance.PlayerManager.Me.HasOption(BoatOptionType.foil)) { // Voile d'eau

			float twaMerge = BoatPolar.foil.twaMerge;
			float twsMerge = BoatPolar.foil.twsMerge;

			float val_twa = Mathf.Min(1, Mathf.Max(0, ( twa - BoatPolar.foil.twaMin + twaMerge) / twaMerge)) * 
							Mathf.Min(1, Mathf.Max(0, (-twa + BoatPolar.foil.twaMax + twaMerge) / twaMerge));
			float val_tws = Mathf.Min(1, Mathf.Max(0, ( tws - BoatPolar.foil.twsMin + twsMerge) / twsMerge)) * 
							Mathf.Min(1, Mathf.Max(0, (-tws + BoatPolar.foil.twsMax + twsMerge) / twsMerge));
			speed *= 1 + val_twa * val_tws * (BoatPolar.foil.speedRatio - 1);
		}
		if (Game.Instance.PlayerManager.Me.HasOption(BoatOptionType.hull)) { // Hydroptère
			speed *= BoatPolar.hull.speedRatio;
		}

        // Penalties multiply, so tacking and changing sail together apply both ratios.
        speed = _ApplyPenalty(speed, tacking, gybing, sailChange, Game.Instance.PlayerManager.Me.HasOption(BoatOptionType.winch));

        speed *= BoatPolar.globalSpeedRatio;

		return speed;
	}

	/// <summary>
	/// Each active manoeuvre multiplies speed by its ratio, picking the pro ratio when the winch
	/// option is owned.
	/// </summary>
	public float _ApplyPenalty(float speed, bool tacking, bool gybing, bool sailChange, bool hasWinch) {
		if (tacking) {
			if (hasWinch) {
				speed *= BoatPolar.winch.tack.proRatio;
			} else {
				speed *= BoatPolar.winch.tack.stdRatio;
			}
		}
		if (gybing) {
			if (hasWinch) {
				speed *= BoatPolar.winch.gybe.proRatio;
			} else {
				speed *= BoatPolar.winch.gybe.stdRatio;
			}
		}
		if (sailChange) {
			if (hasWinch) {
				speed *= BoatPolar.winch.sailChange.proRatio;
			} else {
				speed *= BoatPolar.winch.sailChange.stdRatio;
			}
		}
        return speed;
	}

	private float _GetSpeed(int sailId, float tws, float twa) {
		// Both inputs are clamped to the table's last entry, so stronger winds or wider angles
		// read the edge values.
		tws = Mathf.Max(0, Mathf.Min(tws, (float)BoatPolar.tws[BoatPolar.tws.Count-1]));
		twa = Mathf.Max(0, Mathf.Min(Mathf.Abs(twa), (float)BoatPolar.twa[BoatPolar.twa.Count-1]));
		int iTws = _GetTWSIndex(tws, twa);
		int iTwa = _GetTWAIndex(tws, twa);
		int iSail = _GetSailIndex(sailId);

		return _GetSpeedFromIndex(tws, twa, iSail, iTws, iTwa);
	}

    private float _GetSpeedFromIndex(float tws, float twa, int iSail, int iTws, int iTwa) {

        // The speed grid is indexed [twa][tws], and the three neighbours need iTwa+1 and iTws+1 to
        // exist.
        float A = BoatPolar.sail[iSail].speed[iTwa][iTws]; // (twa, tws)
        float B = BoatPolar.sail[iSail].speed[iTwa][iTws+1]; // (twa, tws + 1)
        float C = BoatPolar.sail[iSail].speed[iTwa+1][iTws]; // (twa + 1, tws)
        float D = BoatPolar.sail[iSail].speed[iTwa+1][iTws+1]; // (twa + 1, tws + 1)

        // Linear in wind speed on two angle rows, then linear across angles; tws 12 between 10 and
        // 15 with A=6 and B=8 gives 6+2*2/5 = 6.8.
        float speedUpper = A + (tws - BoatPolar.tws[iTws]) * (B - A) / (BoatPolar.tws[iTws+1] - BoatPolar.tws[iTws]);
        float speedDown  = C + (tws - BoatPolar.tws[iTws]) * (D - C) / (BoatPolar.tws[iTws+1] - BoatPolar.tws[iTws]);

        return speedUpper + (twa - BoatPolar.twa[iTwa]) * (speedDown - speedUpper) / (BoatPolar.twa[iTwa+1] - BoatPolar.twa[iTwa]);
    }

	private int _GetTWSIndex(float tws, float twa) {
		int i = 0;
		// The loop stops at Count-2, so i+1 is always a valid index; with entries 0,5,10,15,20 a
		// value of 20 returns 3 and interpolates exactly to the last column.
		for (; i<BoatPolar.tws.Count-2; i++) {
			if (tws >= BoatPolar.tws[i] && tws < BoatPolar.tws[i+1]) {
				break;
			}
		}
		return i;
	}

	private int _GetTWAIndex(float tws, float twa) {
        int i = 0;
        for (; i<BoatPolar.twa.Count-2; i++) {
            if (Mathf.Abs(twa) >= BoatPolar.twa[i] && Mathf.Abs(twa) < BoatPolar.twa[i+1]) {
                break;
            }
        }
        return i;
	}

	private int _GetSailIndex(int sailId) {
        for (int i=0; i<BoatPolar.sail.Count; i++) {
            if (BoatPolar.sail[i].id == sailId) {
                return i;
            }
        }
        // An unknown sail id falls back to the first sail's row.
        Debug.LogWarningFormat(this, "[VppDataManager]_GetSailIndex : Unknow sailId {0}".ColorTo("ffce00ff"), sailId);
        return 0;
	}
}
