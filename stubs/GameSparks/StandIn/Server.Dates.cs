// Stand-in only (no GameSparks API): the sample world of the data folder was written for one day (SampleDay),
// and a real server dates its answers from the day they are asked. So every date that the stand-in serves is
// moved by the whole days from that day to today: the answers' dates as ReadData reads them (milliseconds since
// 1970, and the seconds of last_seen_rank.ts; not durations, not 0, not a text), and the wind forecast's
// references (cdn/winds/references.txt, read as the game's CDN file: its times in seconds).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    public static partial class Server
    {
        /// <summary>
        /// The moment the data folder's sample world stands at: 2026-12-10, three hours after its boat states were computed (the
        /// game replays a state computed less than 2 h 46 min before minute by minute at each answer, and the stand-in's answers
        /// do not change as a server's do).
        /// </summary>
        public static readonly DateTime SampleDay = new DateTime(2026, 12, 10, 15, 0, 0, DateTimeKind.Utc);

        /// <summary>The whole days from SampleDay to now: what every date served is moved by.</summary>
        public static int DaysMoved { get { return (int)Math.Floor((DateTime.UtcNow - SampleDay).TotalDays); } }

        /// <summary>2001-09-09 in milliseconds since 1970: a larger number of an answer is a date, a smaller one a duration.</summary>
        const long FirstDate = 1000000000000;

        const string TimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>The data with its dates moved by that many days: the numbers from first on (a day being that many of them), the times written out, and last_seen_rank.ts in seconds.</summary>
        static object Dated(object data, long first, long day, int days, string key = null)
        {
            switch (data)
            {
                case Dictionary<string, object> d:
                    foreach (string k in d.Keys.ToList())
                    {
                        d[k] = key == "last_seen_rank" && k == "ts" ? Dated(d[k], first / 1000, day / 1000, days) : Dated(d[k], first, day, days, k);
                    }
                    return d;
                case List<object> l:
                    for (int i = 0; i < l.Count; i++) { l[i] = Dated(l[i], first, day, days); }
                    return l;
                case long n when n >= first:
                    return n + days * day;
                case string s when DateTime.TryParseExact(s, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime time):
                    return time.AddDays(days).ToString(TimeFormat, CultureInfo.InvariantCulture);
            }
            return data;
        }

        /// <summary>The wind forecast's references file (JSON, deflated, AES-CBC, base64, as the game reads it) with its times moved; null when there is none.</summary>
        static byte[] DatedWindReferences(string path)
        {
            if (!File.Exists(path)) { return null; }
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("c8Xq2LwR7nVt4KzP9mYb3HsJ6dFg1AeU");
                aes.IV = Encoding.UTF8.GetBytes("T5rWk8NqZ2vLx7Cm");
                byte[] encrypted = Convert.FromBase64String(File.ReadAllText(path).Trim());
                string json;
                using (var deflate = new DeflateStream(new MemoryStream(aes.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length)), CompressionMode.Decompress))
                using (var reader = new StreamReader(deflate, Encoding.UTF8)) { json = reader.ReadToEnd(); }
                var deflated = new MemoryStream();
                using (var deflate = new DeflateStream(deflated, CompressionLevel.Optimal))
                {
                    byte[] dated = Encoding.UTF8.GetBytes(GSJson.Write(Dated(GSJson.Parse(json), FirstDate / 1000, 86400, DaysMoved)));
                    deflate.Write(dated, 0, dated.Length);
                }
                byte[] plain = deflated.ToArray();
                return Encoding.ASCII.GetBytes(Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)));
            }
        }
    }
}
