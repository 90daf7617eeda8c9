/*
 * Parses a pack listing from a script-data dictionary: a balance, a list of regular packs and an
 * optional full pack. FromJsonDict reads the balance and hands the "packs" array to
 * _DeserializePacks, which marks each regular pack with IsFullPack false. It then parses
 * "fullPack" on its own and marks it with IsFullPack true. The Packs property offers both as one
 * array, with the full pack first. When CheckRC fails, FromDefault leaves an empty array, no full
 * pack and a balance reset through FromDefault(-1, 0).
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using GameSparks.Core;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    //
    // Get pack response
    //
    public class ResponseGetPacks : ResponseBase<ResponseGetPacks>
    {
        public DataBalance balance;

        public Pack[] packs = null;
        public Pack fullPack = null;


        public Pack[] Packs 
        {
            get
            {
                // When fullPack is set, ArrayTools.InsertAt places it at index 0 of the returned
                // array; otherwise the packs field itself is returned.
                return fullPack != null ? ArrayTools.InsertAt<Pack>(packs, fullPack, 0) : packs;   
            }
        }

        public ResponseGetPacks() : base("scriptData", true) { }

        public override ResponseGetPacks FromDefault()
        {
            balance.FromDefault(-1, 0);
            packs = new Pack[0];
            fullPack = null;
            return this;
        }

        public override ResponseGetPacks FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            object tmp = null;

            // balance
            if (dictRoot.TryGetValue("balance", out tmp))
                balance.FromJsonDictNoCheck(tmp as Dictionary<string, object>, -1, 0);
            else
                balance.FromDefault(-1, 0);

            // Deserialize packs
            _DeserializePacks(dictRoot, "packs", ref packs);

            // Deserialize full pack
            if (dictRoot.TryGetValue("fullPack", out tmp) && tmp != null)
            {
                Pack pack = new Pack();
                // A full pack that fails to parse is dropped rather than kept half-filled, leaving
                // fullPack null.
                fullPack = pack.FromJsonDict(tmp as Dictionary<string, object>) == true ? pack : null;
                if (fullPack != null)
                    fullPack.IsFullPack = true;
                pack = null;
            }
            else
            {
                fullPack = null;
            }
            
            tmp = null;
            IsValid = true;
            return this;
        }

        private void _DeserializePacks(Dictionary<string, object> dictRoot, string propertyName, ref Pack[] collection)
        {
            object tmp;
            Pack pack;
            List<Pack> lstPacks;
            List<object> objList;
            // A missing, non-list or empty "packs" value yields an empty array, so collection is
            // not null after this call; null entries and entries that fail to parse are skipped.
            if (dictRoot.TryGetValue(propertyName, out tmp) && (objList = tmp as List<object>) != null && objList.Count > 0)
            {
                lstPacks = new List<Pack>();
                int cnt = objList.Count;
                for (int i = 0; i < cnt; i++)
                {
                    if ((tmp = objList[i]) == null)
                        continue;
                    pack = new Pack();
                    if (!pack.FromJsonDict(tmp as Dictionary<string, object>))
                        continue;
                    pack.IsFullPack = false;
                    lstPacks.Add(pack);
                }
                collection = lstPacks.ToArray();
                lstPacks.Clear();
            }
            else
            {
                collection = new Pack[0];
            }
            tmp = null;
            lstPacks = null;
            objList = null;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("_ balance : ").Append(balance.ToString()).Append("\n|_ packs : ");
            // Numbering counts only non-null packs: for packs [A, null, B] the lines read "0 : A"
            // and "1 : B", and "none" is printed when no pack is listed.
            int cnt = packs != null ? packs.Length : 0;
            Pack p = null;
            int num = 0;
            for (int i = 0; i < cnt; i++)
            {
                p = packs[i];
                if (p == null)
                    continue;
                builder.Append("\n\t|_ ").Append(num).Append(" : ").Append(p.ToString());
                num++;
            }
            if (num == 0)
                builder.Append("\n\t|_ none");

            if (fullPack != null)
                builder.Append("\n|_ fullpack : ").Append(fullPack.ToString());
            else
                builder.Append("\n|_ fullpack : none");

            return builder.ToString();
        }
    }
}
