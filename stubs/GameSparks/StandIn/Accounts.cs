// Stand-in for the game's GameSparks server (the GameSparks service is gone): the players' accounts,
// kept in memory, and the account requests and events the game sends (sign-in, sign-up by mail,
// e-mail and password changes, account removal). Wrong passwords answer the errors the game handles.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameSparks.StandIn
{
    public static partial class Server
    {
        class Account
        {
            public string Id;
            public string UserName;     // the e-mail address; null for a guest
            public string Password;
            public string DisplayName;
            public bool NameChosen;     // the player has given the display name (a guest starts with one made up)
            public string DeviceId;     // the device a guest was made on
            public bool Confirmed;      // has signed in with its password
            public string PendingEmail; // asked for by User_ChangeEmail, set once confirmed
            public long RegisteredMs;   // when the account got its e-mail (unix ms)
            public object Personal;     // the profile that User_SetInfos saved (names, gender, locality...)
        }

        static readonly List<Account> s_accounts = new List<Account>();
        static Account s_session;
        static readonly List<string> s_deletedEmails = new List<string>();   // the addresses of removed accounts, which stay refused
        static int s_nextId;
        static System.Random s_random = new System.Random(1);

        /// <summary>The mails the server sent (address, text), oldest first.</summary>
        public static readonly List<KeyValuePair<string, string>> Mails = new List<KeyValuePair<string, string>>();

        static readonly Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>> s_accountEvents =
            new Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>>
            {
                { "User_SignIn", a => SignIn(Text(a, "email"), Text(a, "password")) },
                { "User_SendPasswordEmail", a => SignUpWithMail(Text(a, "email")) },
                { "User_CancelSignIn", a => CancelSignUp() },
                { "User_ChangeEmail", a => ChangeEmail(Text(a, "password"), Text(a, "newEmail")) },
                { "User_CancelChangeEmail", a => { s_session.PendingEmail = null; return Ok(); } },
                { "User_DeleteAccount", a => DeleteAccount(Text(a, "password")) },
                { "User_SetInfos", a => SetInfos(a.TryGetValue("infos", out object infos) ? infos as Dictionary<string, object> : null) },
                { "User_GetInfos", a => GetInfos() },
            };

        /// <summary>Adds a registered account (as if signed up and confirmed); gives its user id.</summary>
        public static string AddAccount(string email, string password, string displayName)
        {
            Account account = NewAccount();
            account.UserName = email;
            account.Password = password;
            account.DisplayName = displayName;
            account.NameChosen = !string.IsNullOrEmpty(displayName);
            account.Confirmed = true;
            return account.Id;
        }

        /// <summary>The player follows the link of the mail sent to a new address: the address becomes the account's.</summary>
        public static void ConfirmEmail(string email)
        {
            Account account = s_accounts.FirstOrDefault(a => Same(a.PendingEmail, email));
            if (account != null)
            {
                account.UserName = account.PendingEmail;
                account.PendingEmail = null;
            }
        }

        internal static void EndSession()
        {
            s_session = null;
        }

        static void ResetAccounts()
        {
            s_accounts.Clear();
            s_deletedEmails.Clear();
            s_session = null;
            s_nextId = 0;
            s_random = new System.Random(1);
            Mails.Clear();
            // The sample world's registered players: Accounts.json in the data folder, [{email, password, displayName}]
            string seed = System.IO.Path.Combine(DataFolder, "Accounts.json");
            if (System.IO.File.Exists(seed) && GameSparks.Core.GSJson.Parse(System.IO.File.ReadAllText(seed)) is List<object> list)
            {
                foreach (Dictionary<string, object> a in list.OfType<Dictionary<string, object>>())
                {
                    AddAccount(Text(a, "email"), Text(a, "password"), Text(a, "displayName"));
                }
            }
        }

        static Account NewAccount()
        {
            var account = new Account { Id = (++s_nextId).ToString("x24") };
            s_accounts.Add(account);
            return account;
        }

        static bool Same(string email, string other)
        {
            return email != null && other != null && string.Equals(email.Trim(), other.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static Account ByEmail(string email)
        {
            return s_accounts.FirstOrDefault(a => Same(a.UserName, email));
        }

        static bool Registered(Account account)
        {
            return account.UserName != null;
        }

        static void SendMail(string to, string text)
        {
            Mails.Add(new KeyValuePair<string, string>(to, text));
            Debug.Log("GameSparks stand-in: mail to " + to + ": " + text);
        }

        static Dictionary<string, object> Ok(string key = null, object value = null)
        {
            var scriptData = new Dictionary<string, object> { { "rc", "ok" } };
            if (key != null)
            {
                scriptData[key] = value;
            }
            return Script(scriptData);
        }

        static Dictionary<string, object> Rc(string rc, string msg)
        {
            return Script(new Dictionary<string, object> { { "rc", rc }, { "msg", msg } });
        }

        static Dictionary<string, object> Unrecognised()
        {
            return Error("DETAILS", "UNRECOGNISED");
        }

        static Dictionary<string, object> SignedIn(Account account, bool newPlayer)
        {
            s_session = account;
            return new Dictionary<string, object>
            {
                { "authToken", account.Id + "-" + s_random.Next() },
                { "displayName", account.DisplayName },
                { "newPlayer", newPlayer },
                { "userId", account.Id },
            };
        }

        // ---- requests ----

        static Dictionary<string, object> Authenticate(string email, string password)
        {
            Account account = ByEmail(email);
            // an address signed up by mail is known to authentication once User_SignIn has confirmed it
            if (account == null || account.Password != password || !account.Confirmed)
            {
                return Unrecognised();
            }
            return SignedIn(account, false);
        }

        /// <summary>The device's guest, made on its first call.</summary>
        static Dictionary<string, object> AuthenticateDevice(string deviceId)
        {
            Account guest = s_accounts.FirstOrDefault(a => !Registered(a) && a.DeviceId == deviceId);
            bool newPlayer = guest == null;
            if (newPlayer)
            {
                guest = NewAccount();
                guest.DeviceId = deviceId;
                guest.DisplayName = "Sailor" + s_nextId;
            }
            return SignedIn(guest, newPlayer);
        }

        /// <summary>The file AccountDetailsRequest.json (the player's game data), with the account's own fields.</summary>
        static Dictionary<string, object> AccountDetails()
        {
            var details = ReadData("AccountDetailsRequest") as Dictionary<string, object> ?? new Dictionary<string, object>();
            var scriptData = details.TryGetValue("scriptData", out object sd) && sd is Dictionary<string, object> d ? d : new Dictionary<string, object>();
            // the game reads the registration time (ms, 0 for a guest) and the account's e-mail
            if (Registered(s_session) && s_session.RegisteredMs == 0) { s_session.RegisteredMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
            scriptData["registered"] = Registered(s_session) ? s_session.RegisteredMs : 0L;
            if (Registered(s_session)) { scriptData["email"] = s_session.UserName; }
            details["scriptData"] = scriptData;
            details["userId"] = s_session.Id;
            details["displayName"] = s_session.DisplayName;
            return details;
        }

        static Dictionary<string, object> ChangeUserDetails(Dictionary<string, object> request)
        {
            string newPassword = Text(request, "newPassword");
            if (newPassword != null)
            {
                if (s_session.Password != null && Text(request, "oldPassword") != s_session.Password)
                {
                    return Unrecognised();
                }
                s_session.Password = newPassword;
            }
            string displayName = Text(request, "displayName");
            if (displayName != null)
            {
                s_session.DisplayName = displayName;
                s_session.NameChosen = true;
            }
            return new Dictionary<string, object>();
        }

        static Dictionary<string, object> RegisterPush(string pushId)
        {
            if (string.IsNullOrEmpty(pushId))
            {
                return Error("pushId", "REQUIRED");
            }
            return new Dictionary<string, object> { { "registrationId", s_session.Id + "-" + pushId.GetHashCode().ToString("x8") } };
        }

        // ---- events ----

        /// <summary>Gives the e-mail address to the guest playing (or to a new account when the player is registered).</summary>
        static Account Register(string email, string password)
        {
            Account account = Registered(s_session) ? NewAccount() : s_session;
            account.UserName = email.Trim();
            account.Password = password;
            account.Confirmed = false;
            return account;
        }

        /// <summary>A known address with its password: Authenticate (SetDisplayName when it has no name yet,
        /// and the session moves to it); an unknown one signs up: MailSent.</summary>
        static Dictionary<string, object> SignIn(string email, string password)
        {
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
            {
                return Rc("KO", "E-mail and password required");
            }
            Account account = ByEmail(email);
            if (account == null && s_deletedEmails.Any(e => Same(e, email)))
            {
                return Rc("ERR106", "Wrong password");
            }
            if (account == null)
            {
                Register(email, password);
                SendMail(email.Trim(), "Please confirm your e-mail address to finish signing up.");
                return Ok("result", "MailSent");
            }
            if (account.Password != password)
            {
                return Rc("ERR106", "Wrong password");
            }
            account.Confirmed = true;
            if (!account.NameChosen)
            {
                s_session = account;
                return Ok("result", "SetDisplayName");
            }
            return Ok("result", "Authenticate");
        }

        /// <summary>Signs up with an address only: the account gets a connection code, sent by mail.</summary>
        static Dictionary<string, object> SignUpWithMail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return Rc("KO", "E-mail required");
            }
            Account account = ByEmail(email);
            if (account != null && account != s_session)
            {
                return Rc("KO", "E-mail already used");
            }
            account = account ?? Register(email, s_random.Next(100000, 1000000).ToString());
            SendMail(account.UserName, "Your connection code: " + account.Password);
            return Ok();
        }

        /// <summary>Takes back an address not confirmed yet: the account is a guest again.</summary>
        static Dictionary<string, object> CancelSignUp()
        {
            if (Registered(s_session) && !s_session.Confirmed)
            {
                s_session.UserName = null;
                s_session.Password = null;
            }
            return Ok();
        }

        static Dictionary<string, object> ChangeEmail(string password, string newEmail)
        {
            if (!Registered(s_session) || s_session.Password != password)
            {
                return Unrecognised();
            }
            if (string.IsNullOrWhiteSpace(newEmail))
            {
                return Rc("KO", "E-mail required");
            }
            Account owner = ByEmail(newEmail);
            if (owner != null && owner != s_session)
            {
                return Rc("KO", "E-mail already used");
            }
            s_session.PendingEmail = newEmail.Trim();
            SendMail(s_session.PendingEmail, "Please confirm your new e-mail address.");
            return Ok();
        }

        static Dictionary<string, object> DeleteAccount(string password)
        {
            if (!Registered(s_session) || s_session.Password != password)
            {
                return Rc("ERR111", "Wrong password");
            }
            s_accounts.Remove(s_session);
            s_deletedEmails.Add(s_session.UserName);
            s_session = null;
            // the service ends the removed player's session: the game is told so once it has the answer
            Engine.RunLater(PushSessionTerminated, NetworkFrames);
            return Ok();
        }

        /// <summary>The player's infos: only the display name is kept here.</summary>
        static Dictionary<string, object> SetInfos(Dictionary<string, object> infos)
        {
            string name = Text(infos, "first_display_name") ?? Text(infos, "new_display_name");
            if (name != null)
            {
                s_session.DisplayName = name;
                s_session.NameChosen = true;
            }
            if (infos != null && infos.TryGetValue("personal", out object personal) && personal != null)
            {
                s_session.Personal = personal;
            }
            return Ok();
        }

        /// <summary>The file User_GetInfos.json, with the profile the player saved.</summary>
        static Dictionary<string, object> GetInfos()
        {
            var scriptData = ReadData("User_GetInfos") as Dictionary<string, object>;
            if (scriptData == null)
            {
                return Error("error", "unknown event User_GetInfos");
            }
            if (s_session.Personal != null && scriptData.TryGetValue("infos", out object infos) && infos is Dictionary<string, object> fields)
            {
                fields["personal"] = s_session.Personal;
            }
            return Script(scriptData);
        }
    }
}
