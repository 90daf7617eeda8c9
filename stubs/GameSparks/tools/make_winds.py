# Usage: python3 make_winds.py stubs/GameSparks/server/cdn/winds
# The stand-in server's wind forecast: references.txt (JSON, deflated, AES-CBC, base64, as the game reads it)
# and two 1° .wnd grids (U then V, a signed byte each worth sign(b)*(b/8)^2 m/s).
import json, math, zlib, base64, os, sys, calendar, time
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes
from cryptography.hazmat.primitives import padding
out = sys.argv[1]
os.makedirs(out, exist_ok=True)
def enc(ms):
    b = round(8 * math.sqrt(abs(ms)))
    b = min(b, 127)
    return (b if ms >= 0 else -b) & 0xff
def field(rot, scale):
    data = bytearray()
    for i in range(181):
        lat = 90 - i
        for lon in range(360):
            k = scale * (1 + 0.15 * math.sin(math.radians(lon * 2)))
            u = -10 * math.cos(math.radians(4 * lat)) * k
            v = -5 * math.sin(math.radians(4 * lat)) * k
            r = math.radians(rot)
            u, v = u * math.cos(r) - v * math.sin(r), u * math.sin(r) + v * math.cos(r)
            data += bytes([enc(u), enc(v)])
    return bytes(data)
files = {"gfs_a.wnd": field(0, 1.0), "gfs_b.wnd": field(20, 1.25)}
for name, data in files.items():
    open(os.path.join(out, name), "wb").write(data)
start = calendar.timegm((2026, 12, 10, 0, 0, 0))
fmt = lambda ts: time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(ts))
refs = []
# a day on one grid, the next on the other: the forecast a day on differs from now (from 15:00 of the sample day, the
# moment its world stands at, a day on gfs_a, the wind that its boat states were written with)
for n, delta in enumerate(range(0, 169, 3)):
    valid = start + delta * 3600
    refs.append([{"reference": "20261210-00", "reference_ts": start, "valid_ts": valid, "valid_time": fmt(valid),
                  "delta_ref": 0, "delta": delta, "avail_ts": start, "avail_time": fmt(start),
                  "rel_path": "gfs_a.wnd" if ((delta + 9) // 24) % 2 == 1 else "gfs_b.wnd"}])
doc = {"export_ts": start, "export_time": start, "publish_ts": start, "publish_time": start,
       "start_time": start, "start_ts": start, "references": refs}
raw = json.dumps(doc).encode()
c = zlib.compressobj(9, zlib.DEFLATED, -15)
deflated = c.compress(raw) + c.flush()
p = padding.PKCS7(128).padder()
padded = p.update(deflated) + p.finalize()
e = Cipher(algorithms.AES(b"c8Xq2LwR7nVt4KzP9mYb3HsJ6dFg1AeU"), modes.CBC(b"T5rWk8NqZ2vLx7Cm")).encryptor()
open(os.path.join(out, "references.txt"), "w").write(base64.b64encode(e.update(padded) + e.finalize()).decode())
