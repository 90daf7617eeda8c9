// Stand-in for the game's GameSparks server (the GameSparks service is gone): its callback URLs
// (https://KEY.live.gamesparks.net/callback/KEY/NAME/SECRET), answered in process. sendPassword gives a
// known address a new password, sent by mail: {"result":"MailSent"}, else {"result":"Unknown"}. The wind forecast's
// references among the game's CDN files (file://.../winds/references.txt) are answered dated (Server.Dates.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    public static partial class Server
    {
        /// <summary>The answer to a callback URL of the service, or the dated wind references; null for any other URL.</summary>
        static byte[] Callback(string url, byte[] body)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { return null; }
            if (uri.IsFile && uri.AbsolutePath.EndsWith("/winds/references.txt")) { return DatedWindReferences(uri.LocalPath); }
            if (!uri.Host.EndsWith(".gamesparks.net", StringComparison.OrdinalIgnoreCase)) { return null; }
            string[] path = uri.AbsolutePath.Trim('/').Split('/');
            string name = path.Length >= 3 && path[0] == "callback" ? path[2] : null;
            Dictionary<string, string> form = (body != null ? Encoding.UTF8.GetString(body) : "")
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(f => f.Split(new[] { '=' }, 2))
                .ToDictionary(f => Uri.UnescapeDataString(f[0]), f => f.Length > 1 ? Uri.UnescapeDataString(f[1]) : "");
            var answer = new Dictionary<string, object>();
            if (name == "sendPassword")
            {
                Account account = form.TryGetValue("email", out string email) ? ByEmail(email) : null;
                if (account == null)
                {
                    answer["result"] = "Unknown";
                }
                else
                {
                    account.Password = s_random.Next(100000, 1000000).ToString();
                    SendMail(account.UserName, "Your new password: " + account.Password);
                    answer["result"] = "MailSent";
                }
            }
            else
            {
                answer["error"] = "unknown callback " + name;
            }
            return Encoding.UTF8.GetBytes(GSJson.Write(answer));
        }
    }
}
