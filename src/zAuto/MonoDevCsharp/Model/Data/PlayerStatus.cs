/*
 * Lists the accepted player status strings and turns a boat's player into a numeric priority,
 * where an earlier tier gets a smaller value.
 */
using UnityEngine;

public class PlayerStatus {
    public const string TopVSR = "top";
    public const string Sponsor = "sponsor";
    public const string Real = "real";
    public const string Certified = "certified";
    public const string Regular = "normal";
	public const string PiloatBoat = "pilotBoat";
	public const string Champion = "champion";

	public PlayerStatus() {
	}

    /// <summary>
    /// Makes an exact, case-sensitive match against the seven constants; null returns false.
    /// </summary>
    public static bool IsValid(string status) {
        return (status == Regular)
            || (status == TopVSR)
            || (status == Certified)
            || (status == Real)
            || (status == Sponsor)
			|| (status == PiloatBoat)
			|| (status == Champion);
    }

    /// <summary>
    /// The first matching check sets the tier, from 0 to 10, so a champion who ranks first still
    /// gets 1. A player who matches none gets 999, and the local player returns -1 before any of
    /// this.
    /// </summary>
    public static float GetPriorityOrder(BoatDisplay boatDisplay) {
        if (boatDisplay.Player.IsMe) {
            return -1.0f;
        }

		float ret = 999f;
		if (boatDisplay.Player.Status == PiloatBoat) {
			ret = 0f;

		} else if (boatDisplay.Player.Status == Champion) {
			ret = 1f;

		} else if (boatDisplay.Player is PlayerGhost) {
			ret = 2f;

		} else if (boatDisplay.Player.Rank == 1) {
			ret = 3f;

		} else if (boatDisplay.Player.Status == TopVSR) {
			ret = 4f;

		} else if (boatDisplay.Player.Status == Sponsor) {
            ret = 5f;

        } else if (boatDisplay.Player.Status == Real) {
            ret = 6f;

        } else if (boatDisplay.Player.Status == Certified) {
            ret = 7f;

        } else if (boatDisplay.Player.IsTeam) {
            ret = 8f;

        } else if (boatDisplay.Player.IsFollowee) {
            ret = 9f;

        } else if (boatDisplay.Player.Status == Regular) {
            ret = 10f;
        }

		// For y between -90 and 90 this subtracts 0 to 0.5, so a higher y gives a smaller value
		// without reaching the next tier. A champion at y 30 gives 1 - 120/360, about 0.67.
		ret -= ((boatDisplay.Player.Coords.y + 90f) / 360f);

		return ret;
    }
}
