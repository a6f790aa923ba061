/*
 * Tracks two things in the local SQLite store: how much of each item has been consolidated for an
 * order and warehouse, and which bins each order's consolidation uses. Every public method opens
 * its own store through GetStore and disposes it when the call ends. Quantity rows are keyed by
 * CreateKey over order, item and warehouse. Bin rows are keyed by the order id and hold all of
 * that order's bins in one ';'-joined string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.Common.Interfaces.Plugin;



namespace DrateVex.Repository
{
    public class ConsolidationStore : IConsolidationTracking
    {
        /// <summary>
        /// A fresh store is built on every call, so the schema check for both entity types runs
        /// each time and no connection outlives a method.
        /// </summary>
        private SQLiteDataStore GetStore()
        {
            var store = new SQLiteDataStore(AppInfo.LocalStoreFileName);
            store.AddType(typeof(ConsolidationTracking));
            store.AddType(typeof(ConsolidationOrderBinsTracking));
            store.CreateOrUpdateStore();
            return store;
        }

        public double GetConsolidatedQty(string order, string itemcode, string warehouse)
        {
            using (var store = GetStore())
            {
                // When no row exists for the key, the result is zero rather than null.
                var existing = store.Select<ConsolidationTracking>(CreateKey(order, itemcode, warehouse));
                return (existing == null) ? 0 : existing.Qty;
                
            }
        }

        public void AddConsolidatedQty(string order, string itemcode, string warehouse, double qty)
        {
            using (var store = GetStore())
            {
                var id = CreateKey(order, itemcode, warehouse);
                var existing = store.Select<ConsolidationTracking>(id);

                // A new row starts at 0 so the add below gives it exactly qty. LastUpdated is set
                // only when the row is created. For example, a stored Qty of 3 plus 2 is saved as
                // 5 through Update.
                var obj = existing ?? new ConsolidationTracking { Qty = 0, LineId = id, LastUpdated = DateTime.UtcNow };
                obj.Qty += qty;
                if (existing != null)
                    store.Update(obj);
                else
                    store.Insert(obj);
            }
        }

        public void RemoveConsolidatedQty(string order, string itemcode, string warehouse, double qty)
        {
            using (var store = GetStore())
            {
                var id = CreateKey(order, itemcode, warehouse);
                var existing = store.Select<ConsolidationTracking>(id);
                // Removing from a line that was never tracked does nothing.
                if (existing == null)
                    return;

                // The subtraction is clamped so Qty never goes negative. For example, removing 5
                // from 3 subtracts 3 and leaves 0, and the row is deleted. The 0.00001 tolerance
                // treats tiny floating-point leftovers as empty.
                existing.Qty -= Math.Min(existing.Qty, qty);
                if (existing.Qty < 0.00001)
                    store.Delete(existing);
                else
                    store.Update(existing);
            }
        }

        public string CreateKey(string order, string itemcode, string warehouse)
        {
            // The key is the start of the SHA-256 of the three parts joined with ';' (a null part
            // counts as an empty string), so it stays the same across runs and runtimes.
            return Utility.Hash.Calculate(string.Join(";", order, itemcode, warehouse)).Substring(0, 20);
        }

        /// <summary>
        /// This method only reads. It calls onBin once for each order that has a bin row, passing
        /// the joined bin string, or "" when that string is null. Orders with no row are skipped.
        /// </summary>
        public void UpdateOrderConsolidatedBins(List<string> orders, Action<string, string> onBin)
        {
            using (var store = GetStore())
            {
                foreach (var order in orders)
                {
                    var existing = store.Select<ConsolidationOrderBinsTracking>(order);
                    if (existing != null)
                        onBin(order, existing.Bins ?? "");
                }
            }
        }
        public void ClearOrderConsolidationBin(string order)
        {
            using (var store = GetStore())
            {
                try
                {
                    // Any exception from the delete is swallowed, so callers never learn whether a
                    // row was removed.
                    store.Delete<ConsolidationOrderBinsTracking>(order);
                }
                catch
                {

                }
            }
        }

        public void AddOrderConsolidationBin(string order, string bin)
        {
            using (var store = GetStore())
            {
                try
                {
                    var existing = store.Select<ConsolidationOrderBinsTracking>(order);
                    // The first bin for an order is stored as given.
                    if (existing == null)
                        store.Insert(new ConsolidationOrderBinsTracking { OrderId = order, Bins = bin });
                    else
                    {
                        // Empty pieces are dropped, and a bin is appended only when it is absent,
                        // so the list stays free of duplicates. For example, "A;B" plus "B" stays
                        // "A;B", while "A;B" plus "C" becomes "A;B;C".
                        var bins = (existing.Bins ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (!bins.Contains(bin))
                            bins.Add(bin);

                        existing.Bins = string.Join(";", bins);
                        store.Update(existing);
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
