/*
 * Keeps one user's list of purchases still to be handled, mirrored in local storage under a key
 * built from that user's id. Each public call either takes the user id from the GameSparks
 * platform or is given one. When that id differs from the one in memory, the list is reloaded for
 * it first, so the object holds one user's data at a time. Add, Remove and RemoveAt change the
 * list and, when shouldSave is true, write the whole object back through
 * Game.Instance.LocalStorage. For the user already in memory, Get returns a copy without null or
 * ignored entries, and IgnoreCurrent flags the first of those entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using GameSparks.Core;
using UnityEngine.Purchasing.Security;

[Serializable]
public class PendingPurchases
{
    [NonSerialized]
    private const string StorageFileNameFormat = "vro.{0}.pendingpurchases";

    #region Vars

    /// <summary>
    /// Id of the user whose entries are in Collection; each call compares it with the requested id
    /// to decide whether _Load must run first.
    /// </summary>
    public string UserId;
    public List<PendingPurchase> Collection = new List<PendingPurchase>();

    #endregion

    #region Methods

    #region Add

    /// <summary>
    /// Resolves the platform user id and delegates; with no signed-in user it logs and returns
    /// false without touching the list.
    /// </summary>
    public bool Add(string payload, Pack pack, ReceiptAdditionalDataAndroid subscriptionDataAndroid, ReceiptAdditionalDataIOS subscriptionDataIOS, int raceId, int legNum, string signature = null, bool shouldSave = true)
    {

        string userId;
        if (string.IsNullOrEmpty(userId = this._GetUserId()))
        {
            Debug.LogWarning("[PendingPurchases][Add] Could not add payload as user id could not be found".ColorTo("ffce00ff"));
            return false;
        }
        return this.Add(userId, payload, pack, subscriptionDataAndroid, subscriptionDataIOS, raceId, legNum, signature, shouldSave);
    }

    /// <summary>
    /// Checks storage (only when saving), payload, user id and pack in that order; any failure
    /// returns false with nothing changed.
    /// </summary>
    public bool Add(string userId, string payload, Pack pack, ReceiptAdditionalDataAndroid subscriptionDataAndroid, ReceiptAdditionalDataIOS subscriptionDataIOS, int raceId, int legNum, string signature = null, bool shouldSave = true)
    {
        if (shouldSave)
        {
            if (Game.Instance == null || Game.Instance.LocalStorage == null)
            {
                Debug.LogWarning("[PendingPurchases][Add] Could not add pending purchase and save as local storage could not be found".ColorTo("ffce00ff"));
                return false;
            }
        }
        if (string.IsNullOrEmpty(payload))
        {
            Debug.LogWarning("[PendingPurchases][Add] Could not add pending purchase as it is empty".ColorTo("ffce00ff"));
            return false;
        }
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogWarning("[PendingPurchases][Add] Could not add pending purchase as user id is empty".ColorTo("ffce00ff"));
            return false;
        }
        if(pack == null || !pack.IsValid)
        {
            Debug.LogWarning("[PendingPurchases][Add] Could not add pending purchase as passed pack is invalid".ColorTo("ffce00ff"));
            return false;
        }
        // Switches to the given user's stored list before adding, so the save under this user's
        // key holds that user's entries and not those of the user loaded before.
        if (userId != this.UserId)
        {
            this._Load(userId);
            this.UserId = userId;
        }
        PendingPurchase toAdd = new PendingPurchase()
        {
            Payload = payload,
            Signature = signature,
            Pack = pack,
            RaceId = raceId,
            LegNum = legNum,
            SubscriptionDataAndroid = subscriptionDataAndroid,
            SubscriptionDataIOS = subscriptionDataIOS
        };
        // Contains relies on PendingPurchase.Equals, so an entry with the same payload and
        // signature as a held one is rejected, whatever its pack or race data.
        if (this.Collection.Contains(toAdd))
        {
            Debug.LogWarning("[PendingPurchases][Add] Could not add pending purchase as it is aldready in the collection".ColorTo("ffce00ff"));
            return false;
        }
        this.Collection.Add(toAdd);
        if (shouldSave)
        {
            // The whole object, UserId and list, is written under the user's key; with shouldSave
            // false the entry exists only in memory.
            Game.Instance.LocalStorage.SaveObject<PendingPurchases>(this, string.Format(PendingPurchases.StorageFileNameFormat, userId));
        }
        return true;
    }
    #endregion


    #region Remove


    /// <summary>
    /// Resolves the platform user id and delegates; returns false when no user is signed in.
    /// </summary>
    public bool RemoveAt(int index, bool shouldSave = true)
    {
        string userId;
        if (string.IsNullOrEmpty(userId = this._GetUserId()))
        {
            Debug.LogWarning("[PendingPurchases][Remove] Could not remove pending purchase as user id could not be found".ColorTo("ffce00ff"));
            return false;
        }
        return this.RemoveAt(userId, index, shouldSave);
    }

    public bool RemoveAt(string userId, int index, bool shouldSave)
    {
        if (shouldSave)
        {
            if (Game.Instance == null || Game.Instance.LocalStorage == null)
            {
                Debug.LogWarning("[PendingPurchases][RemoveAt] Could not remove pending purchase and save as local storage could not be found".ColorTo("ffce00ff"));
                return false;
            }
        }
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogWarning("[PendingPurchases][RemoveAt] Could not remove pending purchase as user id is empty".ColorTo("ffce00ff"));
            return false;
        }
        if (this.UserId != userId)
        {
            this._Load(userId);
            this.UserId = userId;
        }

        // The index points into the full Collection, which can hold ignored or null entries, not
        // into the filtered list Get returns.
        if (index < 0 || index >= this.Collection.Count)
        {
            Debug.LogWarning("[PendingPurchases][RemoveAt] Could not remove pending purchase as passed index is out of bounds".ColorTo("ffce00ff"));
            return false;
        }

        this.Collection.RemoveAt(index);
        if (shouldSave)
        {
            Game.Instance.LocalStorage.SaveObject<PendingPurchases>(this, string.Format(PendingPurchases.StorageFileNameFormat, userId));
        }

        return true;
    }

    public bool Remove(string payload, bool shouldSave = true)
    {
        string userId;
        if(string.IsNullOrEmpty(userId = this._GetUserId()))
        {
            Debug.LogWarning("[PendingPurchases][Remove] Could not remove pending purchase as user id could not be found".ColorTo("ffce00ff"));
            return false;
        }
        return this.Remove(userId, payload, shouldSave);
    }

    /// <summary>
    /// Runs the same checks as Add, then removes the first entry whose payload matches; the
    /// signature is not compared here.
    /// </summary>
    public bool Remove(string userId, string payload, bool shouldSave = true)
    {
        if (shouldSave)
        {
            if (Game.Instance == null || Game.Instance.LocalStorage == null)
            {
                Debug.LogWarning("[PendingPurchases][Remove] Could not remove pending purchase and save as local storage could not be found".ColorTo("ffce00ff"));
                return false;
            }
        }
        if (string.IsNullOrEmpty(payload))
        {
            Debug.LogWarning("[PendingPurchases][Remove] Could not remove pending purchase as it is empty".ColorTo("ffce00ff"));
            return false;
        }
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogWarning("[PendingPurchases][Remove] Could not remove pending purchase as user id is empty".ColorTo("ffce00ff"));
            return false;
        }
        if (this.UserId != userId)
        {
            this._Load(userId);
            this.UserId = userId;
        }

        int length = this.Collection.Count;
        for(int i = 0; i < length; i++)
        {
            PendingPurchase current = this.Collection[i];
            // Null slots are skipped rather than compared.
            if(current == null)
            {
                continue;
            }
            if(current.Payload == payload)
            {
                // Removing inside the loop is fine because the method returns right after, so the
                // cached length is never used again.
                this.Collection.RemoveAt(i);
                if (shouldSave)
                {
                    Game.Instance.LocalStorage.SaveObject<PendingPurchases>(this, string.Format(PendingPurchases.StorageFileNameFormat, userId));
                }
                return true;
            }
        }
        Debug.LogWarning("[PendingPurchases][Remove] Could not remove pending purchase as it was not found in collection".ColorTo("ffce00ff"));
        return false;
    }

    #endregion

    #region Get

    /// <summary>
    /// With no platform user it returns a new empty list, not the stored one.
    /// </summary>
    public List<PendingPurchase> Get()
    {
        string userId;
        if (string.IsNullOrEmpty(userId = this._GetUserId()))
        {
            Debug.LogWarning("[PendingPurchases][Get] Could not get pending purchases as user id could not be found".ColorTo("ffce00ff"));
            return new List<PendingPurchase>();
        }
        return this.Get(userId);
    }

    public List<PendingPurchase> Get(string userId)
    {
        if (this.UserId != userId)
        {
            // For a different user, the list just loaded is returned as is: it is the live
            // Collection, not a filtered copy.
            return this._Load(userId);
        }
        // The copy lets entries be dropped without changing Collection, though the entries
        // themselves are shared objects.
        List<PendingPurchase> toRet = new List<PendingPurchase>(this.Collection);

        int length = toRet.Count;
        for (int i = 0; i < length; i++)
        {
            PendingPurchase current = toRet[i];
            if (current == null || current.IsIgnored)
            {
                // Stepping i and length back after each removal keeps the next element from being
                // skipped: with [ignored A, B], A goes at i 0, i returns to 0, and B is then
                // checked and kept.
                toRet.RemoveAt(i);
                i--;
                length--;
            }
        }

        return toRet;
    }

    #endregion

    #region Ignore Item

    public void IgnoreCurrent()
    {
        // Get's list is a copy but holds the same objects, so flagging its first entry hides that
        // item from later Get calls on this object.
        List<PendingPurchase> collection = this.Get();
        if(collection.Count > 0)
        {
            collection[0].IsIgnored = true;
        }
    }

    #endregion

    #region Utils

    /// <summary>
    /// Brings Collection in line with userId: an empty id clears the list and UserId, and a new id
    /// clears the list. A stored copy, when storage and saved entries exist, then replaces the list
    /// with a fresh List of its entries. With no storage or no saved entries, the list stays as it
    /// was after the clearing step.
    /// </summary>
    private List<PendingPurchase> _Load(string userId)
    {
        if(string.IsNullOrEmpty(userId))
        {
            this.Collection.Clear();
            this.UserId = null;
            return this.Collection;
        }
        if(userId != this.UserId)
        {
            this.Collection.Clear();
            this.UserId = userId;
        }
        if (Game.Instance != null && Game.Instance.LocalStorage != null)
        {
            PendingPurchases copy = Game.Instance.LocalStorage.LoadObject<PendingPurchases>(string.Format(PendingPurchases.StorageFileNameFormat, userId));
            if (copy != null && copy.Collection != null)
            {
                this.Collection = new List<PendingPurchase>(copy.Collection);
            }
        }
        return this.Collection;
    }

    /// <summary>
    /// Gives null while GameSparks has no platform object; callers treat null and empty alike as no
    /// user.
    /// </summary>
    private string _GetUserId()
    {
        return GS.GSPlatform != null ? GS.GSPlatform.UserId : null;
    }

    #endregion
    #endregion

    #region Nested

    /// <summary>
    /// One stored purchase: the store payload and signature, the pack, race and leg it belongs to,
    /// and any subscription data.
    /// </summary>
    [Serializable]
    public class PendingPurchase
    {
        #region Vars

        /// <summary>
        /// Runtime flag read by Get and set by IgnoreCurrent to hide an entry; being NonSerialized,
        /// it is left out by serializers that honour that attribute.
        /// </summary>
        [NonSerialized]
        public bool IsIgnored;

        public Pack Pack;
        public string Payload;
        public string Signature;
        public int RaceId;
        public int LegNum;
        public ReceiptAdditionalDataIOS SubscriptionDataIOS;
        public ReceiptAdditionalDataAndroid SubscriptionDataAndroid;

        #endregion

        #region Methods

        /// <summary>
        /// True only when the pack exists, passes its own check and has a product id, and the
        /// payload is non-empty.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.Pack == null || !this.Pack.IsValid || string.IsNullOrEmpty(this.Pack.ProductID))
                {
                    return false;
                }
                return !string.IsNullOrEmpty(this.Payload);
            }
        }

        #region Equality

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PendingPurchase);
        }

        /// <summary>
        /// Identity is payload plus signature; null signatures on both sides match, but a null
        /// argument or a null argument payload never does.
        /// </summary>
        public bool Equals(PendingPurchase pendingPurchase)
        {
            if (pendingPurchase == null || pendingPurchase.Payload == null)
            {
                return false;
            }
            return pendingPurchase.Payload == this.Payload && pendingPurchase.Signature == this.Signature;

        }

        /// <summary>
        /// Starts from the object's base hash and XORs in the payload, then the signature, then the
        /// product id, stopping at the first of these that is missing.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Payload == null)
            {
                return base.GetHashCode();
            }
            else if (this.Signature == null)
            {
                return base.GetHashCode() ^ this.Payload.GetHashCode();
            }
            else if (this.Pack == null || string.IsNullOrEmpty(this.Pack.ProductID))
            {
                return base.GetHashCode() ^ this.Payload.GetHashCode() ^ this.Signature.GetHashCode();
            }
            return base.GetHashCode() ^ this.Payload.GetHashCode() ^ this.Signature.GetHashCode() ^ this.Pack.ProductID.GetHashCode();
        }

        #endregion

        #endregion
    }

    #endregion
}
