/*
 * Collects subscription packs from the "subscriptions" array of a script-data dictionary.
 * _DeserializeSubscriptions parses each entry as a Pack, marks it as not a full pack and keeps it
 * only when IsSubscription is true; the result replaces Subscriptions. When CheckRC fails,
 * FromDefault leaves an empty array instead.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using GameSparks.Core;
using GameSparks.Api.Requests;

//
// Response to :
//  GetSubscriptions
//
namespace Services.GameSparks
{
    //
    // Get Subscription response
    //
    public class ResponseGetSubscriptions : ResponseBase<ResponseGetSubscriptions>
    {
        /// <summary>
        /// After a parse, holds only packs whose IsSubscription is true; null before any parse.
        /// </summary>
        public Pack[] Subscriptions = null;



        public ResponseGetSubscriptions() : base("scriptData", true) { }

        public override ResponseGetSubscriptions FromDefault()
        {
            Subscriptions = new Pack[0];

            return this;
        }

        public override ResponseGetSubscriptions FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();


            // Deserialize subscriptions
            _DeserializeSubscriptions(dictRoot, "subscriptions", ref Subscriptions);

            IsValid = true;
            return this;
        }

        private void _DeserializeSubscriptions(Dictionary<string, object> dictRoot, string propertyName, ref Pack[] collection)
        {
            object tmp;
            Pack pack;
            List<Pack> lstSubs;
            List<object> objList;
            // A missing, non-list or empty value gives an empty array, never null. For entries
            // [subscription, null, non-subscription pack], the result has one element: the null
            // entry is skipped and the other pack is filtered out.
            if (dictRoot.TryGetValue(propertyName, out tmp) && (objList = tmp as List<object>) != null && objList.Count > 0)
            {
                lstSubs = new List<Pack>();
                int cnt = objList.Count;
                for (int i = 0; i < cnt; i++)
                {
                    if ((tmp = objList[i]) == null)
                        continue;
                    pack = new Pack();
                    if (!pack.FromJsonDict(tmp as Dictionary<string, object>))
                        continue;
                    pack.IsFullPack = false;
                    if (pack.IsSubscription)
                        lstSubs.Add(pack);
                }
                collection = lstSubs.ToArray();
                lstSubs.Clear();
            }
            else
            {
                collection = new Pack[0];
            }
            tmp = null;
            lstSubs = null;
            objList = null;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("Subscriptions : ");
            // Numbering skips null entries, so indexes stay consecutive; "none" is printed when
            // nothing was listed.
            int cnt = Subscriptions != null ? Subscriptions.Length : 0;
            Pack p = null;
            int num = 0;
            for (int i = 0; i < cnt; i++)
            {
                p = Subscriptions[i];
                if (p == null)
                    continue;
                builder.Append("\n\t|_ ").Append(num).Append(" : ").Append(p.ToString());
                num++;
            }
            if (num == 0)
                builder.Append("\n\t|_ none");

            return builder.ToString();
        }
    }
}
