/*
 * Holds a region record with a numeric id, a name and an admin code, read from a dictionary and
 * convertible to the user profile's local-area type.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Services.GameSparks;

public struct DataRegion
{
    public int _id;
    public string name;
    public string adminCode;
    /// <summary>
    /// Only id and name are carried over; adminCode is dropped.
    /// </summary>
    public UserInfos.Personal.Local ToLocal()
    {
        return new UserInfos.Personal.Local
        {
            id = this._id,
            name = this.name
        };
    }
    /// <summary>
    /// As a struct method, it writes into the instance it is called on. _id, name and adminCode are
    /// all required, but an empty name or admin code is accepted.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
            return false;
        object tmp;

        // _id
        if (!dictRoot.TryGetValue("_id", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out _id))
            return false;
        // name
        if (dictRoot.TryGetValue("name", out tmp) && tmp != null)
        {
            name = tmp.ToString();
        }
        else
        {
            return false;
        }

        // adminCode
        if (dictRoot.TryGetValue("adminCode", out tmp) && tmp != null)
        {
            adminCode = tmp.ToString();
        }
        else
        {
            return false;
        }
            
        tmp = null;
        return true;
    }
    public override string ToString()
    {
        return new StringBuilder("_id : ").Append(_id.ToString()).Append(", name : ").Append(name).Append(", adminCode : ").Append(adminCode).ToString();
    }
}
