using System.Collections.Generic;
using GameSparks.Core;
using Services.GameSparks;

// The player's account infos (User_GetInfos / User_SetInfos), edited by the account popup
public class UserInfos
{
    public class Personal
    {
        // A place picked from the server's lists (region, city, yacht club)
        public struct Local
        {
            public int id;
            public string name;

            public Local FromDefault()
            {
                id = 0;
                name = null;
                return this;
            }

            public Local FromJsonDict(Dictionary<string, object> dictRoot)
            {
                FromDefault();
                if (dictRoot == null)
                {
                    return this;
                }

                object val;
                if (!dictRoot.TryGetValue("id", out val) || val == null || !int.TryParse(val.ToString(), out id))
                {
                    id = 0;
                }

                if (dictRoot.TryGetValue("name", out val) && val != null)
                {
                    name = val.ToString();
                }

                return this;
            }

            public Dictionary<string, object> ToDict()
            {
                return new Dictionary<string, object> { { "id", id }, { "name", name } };
            }
        }

        public string firstName;
        public string lastName;
        public string gender;       // Constants.GenderType name, null when not set
        public string birthdate;    // timestamp string
        public string country;      // country code
        public Local dept;          // region
        public Local town;
        public Local yachtClub;
        public bool raceInfos;      // opt-in: races news
        public bool partners;       // opt-in: partners news

        public void FromJsonDict(Dictionary<string, object> dictRoot)
        {
            firstName = _GetString(dictRoot, "firstName");
            lastName = _GetString(dictRoot, "lastName");
            gender = _GetString(dictRoot, "gender");
            birthdate = _GetString(dictRoot, "birthdate");
            country = _GetString(dictRoot, "country");
            dept = new Local().FromJsonDict(_GetDict(dictRoot, "dept"));
            town = new Local().FromJsonDict(_GetDict(dictRoot, "town"));
            yachtClub = new Local().FromJsonDict(_GetDict(dictRoot, "yachtClub"));
            raceInfos = _GetBool(dictRoot, "raceInfos");
            partners = _GetBool(dictRoot, "partners");
        }

        public Dictionary<string, object> ToDict()
        {
            return new Dictionary<string, object>
            {
                { "firstName", firstName },
                { "lastName", lastName },
                { "gender", gender },
                { "birthdate", birthdate },
                { "country", country },
                { "dept", dept.ToDict() },
                { "town", town.ToDict() },
                { "yachtClub", yachtClub.ToDict() },
                { "raceInfos", raceInfos },
                { "partners", partners }
            };
        }
    }

    public Personal personal = new Personal();
    public bool canNotChangeDisplayName;    // display name already changed once

    public bool IsLoaded;   // fetched from the server
    public bool IsDirty;    // changed since, to be sent

    // Is the place that a local ranking needs filled in?
    public bool IsLocalSet(LeaderboardPartition partition)
    {
        switch (partition)
        {
            case LeaderboardPartition.country:
                return !string.IsNullOrEmpty(personal.country);
            case LeaderboardPartition.region:
                return !string.IsNullOrEmpty(personal.dept.name);
            case LeaderboardPartition.town:
                return !string.IsNullOrEmpty(personal.town.name);
            case LeaderboardPartition.club:
                return !string.IsNullOrEmpty(personal.yachtClub.name);
            default:
                return true;
        }
    }

    public UserInfos FromJsonDict(Dictionary<string, object> dictRoot)
    {
        personal = new Personal();
        personal.FromJsonDict(_GetDict(dictRoot, "personal"));
        canNotChangeDisplayName = _GetBool(dictRoot, "canNotChangeDisplayName");
        return this;
    }

    public GSData ToGSData()
    {
        if (personal == null)
        {
            return null;
        }

        return new GSData(new Dictionary<string, object> { { "personal", personal.ToDict() } });
    }

    private static string _GetString(Dictionary<string, object> dict, string key)
    {
        object val;
        return (dict != null && dict.TryGetValue(key, out val) && val != null) ? val.ToString() : null;
    }

    private static bool _GetBool(Dictionary<string, object> dict, string key)
    {
        object val;
        bool res;
        return dict != null && dict.TryGetValue(key, out val) && val != null && bool.TryParse(val.ToString(), out res) && res;
    }

    private static Dictionary<string, object> _GetDict(Dictionary<string, object> dict, string key)
    {
        object val;
        return (dict != null && dict.TryGetValue(key, out val)) ? val as Dictionary<string, object> : null;
    }
}
