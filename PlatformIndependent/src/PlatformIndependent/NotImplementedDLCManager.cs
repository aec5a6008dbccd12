/*
 * Fallback DLC manager that keeps the base initialisation and item lookups. It reports every item
 * as not purchased, whether asked by id, name or item, including a null item.
 */
using System.Collections;

namespace PlatformIndependent
{
    public sealed class NotImplementedDLCManager : DLCManager
    {
        protected override IEnumerator InitCoroutine(DLCItem[] dlcItems)
        {
            return base.InitCoroutine(dlcItems);
        }

        public override bool IsDLCPurchased(DLCItem dlcItem)
        {
            if(dlcItem == null)
            {
                return false;
            }

            return false;
        }

        public override bool IsDLCPurchased(int dlcId)
        {
            return false;
        }

        public override bool IsDLCPurchased(string dlcName)
        {
            return false;
        }
    }
}
