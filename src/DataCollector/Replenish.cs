/*
 * Prepares replenishment lines. For each line it suggests up to three bins to pick from, drawn
 * from location inventory of that item in the same warehouse. It also marks the operator holding
 * the replenish lock on the line's order. Inventory for all distinct items is fetched once and
 * reused for every line. The inventory itself is added only when an order value is given.
 */
using DrateVex.Services;
using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using System.Collections.Generic;
using System.Linq;
using System;

namespace DrateVex.DataCollector
{
    public class Replenish : DataCollectorBase, IDataCollector
    {
        public const string REPLENISH_LOCK = "DrateVex.Controller.Replenish.ReplenishHeaderController";
        public const int REPLENISH_LOCK_DURATION_IN_HOURS = 1;

        public Replenish(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, true)
        {
        }

        public void AddData(string order)
        {
            var data = _plugin.GetInterface<IReplenishData>();
            _plugin.GetInterface<IGeneralData>();
            var enqData = data.GetItems(order);
            var items = (from t in enqData select t.Item).Distinct().ToArray();

            var inv = GetItemsInfo(null, items, InventoryTypeToInclude.Location, false);

            var locking = Resolver.Resolve<IOrderLocking>();

            // Collect inventory with item codes
            // take away locations that are source locations
            // sort by expiry date oldest to newet
            // Take max of 3 bins from these and reserve bins(excluding locations that are source locations)
            foreach (var r in enqData)
            {
                var aboveLevel2 = r.Level > 2;
                // The default bin is never suggested. For lines above level 2 the reserve bins are
                // excluded too, so stock is drawn from elsewhere. Location comparison ignores
                // case.
                var locationsToExclude = new List<string> { LocationHelper.MakeLocation(r.Warehouse, r.DefaultBin) };
                if (aboveLevel2)
                {
                    locationsToExclude.AddRange(r.ReserveBins.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => LocationHelper.MakeLocation(r.Warehouse, t.Trim())));
                }
                var finalInv = from t in inv.Inventory where
                               (t.ItemCode == r.Item && LocationHelper.ExtractSite(t.Location) == r.Warehouse 
                               && !locationsToExclude.Contains(t.Location,StringComparer.InvariantCultureIgnoreCase))
                               select t;
                // At level 2 or below, bins sort by bin name and then by expiry. Above level 2,
                // they sort purely oldest expiry first.
                if (!aboveLevel2)
                {
                    finalInv = finalInv.OrderBy(t => LocationHelper.ExtractBin(t.Location)).ThenBy(t => t.ExpiryDate);
                }
                else
                {
                    finalInv = finalInv.OrderBy(t => t.ExpiryDate);
                }
                // Slots fill in sort order, and missing slots get an empty bin and zero quantity.
                // For example, two matching rows leave bin 3 as "" with quantity 0.
                r.SuggestedPickBin1 = finalInv.Count() > 0 ? LocationHelper.ExtractBin(finalInv.ElementAt(0).Location) : "";
                r.SuggestedPickBin2 = finalInv.Count() > 1 ? LocationHelper.ExtractBin(finalInv.ElementAt(1).Location) : "";
                r.SuggestedPickBin3 = finalInv.Count() > 2 ? LocationHelper.ExtractBin(finalInv.ElementAt(2).Location) : "";
                r.SuggestedPickBin1Qty = finalInv.Count() > 0 ? finalInv.ElementAt(0).BaseQty : 0;
                r.SuggestedPickBin2Qty = finalInv.Count() > 1 ? finalInv.ElementAt(1).BaseQty : 0;
                r.SuggestedPickBin3Qty = finalInv.Count() > 2 ? finalInv.ElementAt(2).BaseQty : 0;

                // The lock is only read here, never set, and an existing holder is shown as the
                // line's operator.
                var gotLock = locking.GetLock(r.OrderNumber, "", REPLENISH_LOCK);
                if (gotLock != null)
                {
                    r.Operator = gotLock.OrderUser;
                }
            }

            // An empty ReplenishLine array is added before the populated lines.
            Add(new Model.ReplenishLine[] { });
            Add(enqData.ToArray());

            if (!string.IsNullOrEmpty(order))
            {
                Add(inv);
            }
        }
    }
}
