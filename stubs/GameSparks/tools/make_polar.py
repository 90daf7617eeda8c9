# The stand-in server's sample polars: an IMOCA-like boat (Meta_GetPolar.json, polar 1) and a Figaro-like one, slower, with
# smaller foils (Meta_GetPolar.polar_id=2.json, polar 2); seven sails each, speed[twa][tws] in knots.
# Usage: python3 make_polar.py stubs/GameSparks/server  (whole speeds get +0.01: the game reads each speed as a double)
import json, math, os, sys
out = sys.argv[1]
tws = [0, 4, 8, 12, 16, 20, 25, 30, 40]
twa = [0, 30, 40, 50, 60, 75, 90, 110, 130, 150, 170, 180]
# each sail: (name, best twa, width, efficiency)
sails = [(1, "JIB", 60, 35, 1.0), (2, "SPI", 150, 35, 1.05), (3, "STAYSAIL", 75, 30, 0.9),
         (4, "LIGHT_JIB", 50, 30, 0.95), (5, "CODE_0", 95, 30, 1.0), (6, "HEAVY_GNK", 135, 30, 0.95), (7, "LIGHT_GNK", 160, 30, 1.0)]
def base(a, s):
    if a < 30 or s == 0: return 0.0
    wind = min(s, 25) * 0.62 + max(0, s - 25) * 0.1
    return wind * (0.75 + 0.35 * math.sin(math.radians(min(a, 130) * 0.9)))
# each boat: (polar id, label, speed factor, foils' speed ratio, file)
boats = [(1, "IMOCA 60", 1.0, 1.04, "Meta_GetPolar.json"), (2, "Figaro 3", 0.7, 1.02, "Meta_GetPolar.polar_id=2.json")]
import re
for pid, label, factor, foil, file in boats:
    polar = {"_id": pid, "label": label, "globalSpeedRatio": 1.0, "iceSpeedRatio": 0.3, "autoSailChangeTolerance": 0.97,
      "foil": {"speedRatio": foil, "twaMin": 70, "twaMax": 160, "twaMerge": 10, "twsMin": 11, "twsMax": 40, "twsMerge": 5},
      "hull": {"speedRatio": 1.003},
      "winch": {"tack": {"stdTimerSec": 300, "stdRatio": 0.5, "proTimerSec": 180, "proRatio": 0.8},
                "gybe": {"stdTimerSec": 300, "stdRatio": 0.5, "proTimerSec": 180, "proRatio": 0.8},
                "sailChange": {"stdTimerSec": 300, "stdRatio": 0.5, "proTimerSec": 180, "proRatio": 0.8}},
      "tws": tws, "twa": twa, "sail": []}
    for sid, name, best, width, eff in sails:
        rows = []
        for a in twa:
            row = []
            for s in tws:
                f = eff * math.exp(-((a - best) / (width * 1.6)) ** 2)
                row.append(round(factor * base(a, s) * (0.55 + 0.45 * f), 2) * 1.0)
            rows.append(row)
        polar["sail"].append({"id": sid, "name": name, "speed": rows})
    for s in polar["sail"]:
        s["speed"] = [[(v if v != int(v) else v + 0.01) for v in row] for row in s["speed"]]
    text = json.dumps({"rc": "ok", "polar": polar}, indent=2)
    text = re.sub(r'\[\s*([-0-9.,\s]+?)\s*\]', lambda m: '[' + ', '.join(x.strip() for x in m.group(1).split(',')) + ']', text)
    open(os.path.join(out, file), "w").write(text + "\n")
