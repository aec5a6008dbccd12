/*
 * Holds the list of downloadable content items for the current platform and answers lookups over
 * it; the shared instance is reached through PlatformManager.Inst. Init runs InitCoroutine on the
 * PlatformManager, which stores the array and sets IsInitialised. Until then DLCItems is null and
 * every lookup returns null. Purchase checks are left abstract for each platform's subclass, and
 * DLCItem is the plain record the lookups return.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PlatformIndependent
{
    public abstract class DLCManager
    {
        /// <summary>
        /// Returns null instead of throwing while no PlatformManager exists.
        /// </summary>
        public static DLCManager Inst
        {
            get
            {
                if (PlatformManager.Inst == null)
                {
                    return null;
                }

                return PlatformManager.Inst.DLCManager;
            }
        }
        public bool IsInitialised { get; protected set; }
        public DLCItem[] DLCItems { get; protected set; }

        /// <summary>
        /// Needs PlatformManager.Inst to be set, since the coroutine runs on it; the returned
        /// Coroutine can be yielded on to wait for initialisation.
        /// </summary>
        public virtual Coroutine Init(DLCItem[] dlcItems)
        {
            return PlatformManager.Inst.StartCoroutine(InitCoroutine(dlcItems));
        }

        protected virtual IEnumerator InitCoroutine(DLCItem[] dlcItems)
        {
            DLCItems = dlcItems;
            IsInitialised = true;

            yield break;
        }

        public delegate void DLCInstalledCallback(DLCItem installedDLCItem);
        public DLCInstalledCallback OnDLCInstalledCallback;

        /// <summary>
        /// Collects purchased items in array order; with availableOnly, unavailable items are
        /// skipped even if purchased. Example: items {A purchased, B purchased but unavailable}
        /// give [A, B] by default and [A] with availableOnly.
        /// </summary>
        public virtual List<DLCItem> GetPurchasedDLC(bool availableOnly = false)
        {
            if(DLCItems == null)
            {
                return null;
            }

            var dlc = new List<DLCItem>();
            for(var i = 0; i < DLCItems.Length; i++)
            {
                if(availableOnly && !DLCItems[i].Available)
                {
                    continue;
                }
                else if(DLCItems[i].Purchased)
                {
                    dlc.Add(DLCItems[i]);
                }
            }

            return dlc;
        }

        /// <summary>
        /// Returns every item whose Available flag is set, in array order, or null before Init.
        /// </summary>
        public virtual List<DLCItem> GetAvailableDLC(bool removePurchased = false)
        {
            if (DLCItems == null)
            {
                return null;
            }

            var dlc = new List<DLCItem>();
            for (var i = 0; i < DLCItems.Length; i++)
            {
                if (DLCItems[i].Available)
                {
                    dlc.Add(DLCItems[i]);
                }
            }

            return dlc;
        }

        /// <summary>
        /// Linear search; with duplicate Ids the first match wins, and null means either no match
        /// or no items yet.
        /// </summary>
        public virtual DLCItem GetDLCItemById(int id)
        {
            if (DLCItems == null)
            {
                return null;
            }

            for (var i = 0; i < DLCItems.Length; i++)
            {
                var item = DLCItems[i];
                if(item.Id == id)
                {
                    return item;
                }
            }

            return null;
        }

        public virtual DLCItem GetDLCItemByName(string name)
        {
            if (DLCItems == null)
            {
                return null;
            }

            for (var i = 0; i < DLCItems.Length; i++)
            {
                var item = DLCItems[i];
                // The comparison ignores case, so "Bonus" and "BONUS" find the same item.
                if (item.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }

        public abstract bool IsDLCPurchased(int dlcId);
        public abstract bool IsDLCPurchased(string dlcName);
        public abstract bool IsDLCPurchased(DLCItem dlcItem);
    }

    public class DLCItem
    {
        public int Id;
        public string Name;
        public bool Purchased;
        public bool Available = true;

        public DLCItem(int id, string name, bool available = true, bool purchased = false)
        {
            Id = id;
            Name = name;
            Available = available;
            Purchased = purchased;
        }

        /// <summary>
        /// Copies the four fields into a new, separate item, so later changes to one do not affect
        /// the other.
        /// </summary>
        public DLCItem(DLCItem otherItem)
        {
            Id = otherItem.Id;
            Name = otherItem.Name;
            Available = otherItem.Available;
            Purchased = otherItem.Purchased;
        }
    }
}
