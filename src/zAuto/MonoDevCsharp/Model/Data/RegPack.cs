/*
 * Holds a tsNext timestamp and a Timer built from it. FromJsonDict needs the tsNext entry to parse
 * as a long; a failed parse returns false, sets tsNext to 0 and leaves NextTimer unchanged.
 */
using System.Text;
using System.Collections.Generic;

public struct RegPack {
    public long tsNext;

    public Timer NextTimer;

    public bool FromJsonDict(Dictionary<string, object> dictRoot) {
        if (null == dictRoot) {
            return false;
        }

        object obj;
        if (!dictRoot.TryGetValue("tsNext", out obj) || (null == obj) || !long.TryParse(obj.ToString(), out tsNext)) {
			return false;
		}
        NextTimer = new Timer(tsNext, true);

		return true;
    }

	public RegPack Copy() {
		RegPack ret = new RegPack();

		ret.tsNext = tsNext;
		// Goes through a new Timer's CopyFrom instead of copying the reference, as a plain struct
		// assignment would.
		ret.NextTimer = new Timer().CopyFrom(NextTimer);

		return ret;
	}

    public override string ToString() {
        StringBuilder stringB = new StringBuilder("RegPack: ");

        if (null != NextTimer) {
            stringB.Append("Next: ")
                .Append(NextTimer.ToString());
        } else {
            stringB.Append("Next: null");
        }

        return stringB.ToString();
    }
}
