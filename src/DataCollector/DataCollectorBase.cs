/*
 * Accumulates the row arrays a collector gathers, in the order they are added, and hands them out
 * as one list. GetItemsInfo fetches item data, clearing tracking bits on items flagged
 * TrackOnSaleCanIgnoreTracking when the constructor asked for it. The IItemFullData overload of
 * Add queues each item table in a fixed order, then checks the items for duplicate codes.
 */
using DrateVex.Common.Interfaces.Plugin;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interface.Model;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DrateVex.DataCollector
{
    public class DataCollectorBase
    {
        protected readonly IPlugin _plugin;
        protected readonly IDeviceInfo _info;
        
        /// <summary>
        /// Each entry holds one table's rows. GetCollectedData returns this list itself, so rows
        /// added later also appear in it.
        /// </summary>
        private List<IList> CollectedData = new List<IList>();
        private readonly bool TrackOnSaleCanIgnoreTracking;

        public DataCollectorBase(IPlugin plugin, IDeviceInfo info, bool TrackOnSaleCanIgnoreTracking)
        {
            _plugin = plugin;
            _info = info;
            this.TrackOnSaleCanIgnoreTracking = TrackOnSaleCanIgnoreTracking;
        }

        public IList<IList> GetCollectedData()
        {
            return CollectedData;
        }

        protected void Add<T>(T[] rows)
        {
            CollectedData.Add(rows);
        }


        protected void Add(IItemFullData itemData)
        {
            Add(itemData.Barcodes.ToArray());
            Add(itemData.Batches.ToArray());
            Add(itemData.Colours.ToArray());
            Add(itemData.Grades.ToArray());
            Add(itemData.Inventory.Combine().ToArray());
            Add(itemData.Items.ToArray());
            Add(itemData.LevelCodes.ToArray());
            Add(itemData.PackSizes.ToArray());
            Add(itemData.Revisions.ToArray());
            Add(itemData.Sizes.ToArray());
            Add(itemData.Units.ToArray());
            Add(itemData.DefaultLocations.ToArray());

            // The check runs after all tables are queued, so when it throws, the item data is
            // already in CollectedData.
            var duplicates = itemData.Items.GroupBy(x => x.ItemCode).Where(g => g.Count() > 1).Select(t => t.Key);
            if (duplicates.Any())
                throw new Exception("Duplicate Item Code(s) detected in the database" + string.Join(" , ", duplicates));
        }

 

        protected IItemFullData GetItemsInfo(IGeneralData source, string[] item_codes, InventoryTypeToInclude includeInventory, bool currentDataSourceOnly = false)
        {
            // A null source falls back to the plugin's IGeneralData.
            var items = (source ?? _plugin.GetInterface<IGeneralData>()).GetItemsWithFullInfo(item_codes, includeInventory, currentDataSourceOnly);
            if (TrackOnSaleCanIgnoreTracking)
            {
                foreach (var t in items.Items)
                {
                    if ((t.Tracking & (int)ItemTrackingType.TrackOnSaleCanIgnoreTracking) != 0)
                    {
                        // Clears the three lowest bits of Tracking and keeps all higher bits.
                        t.Tracking = t.Tracking & ~7;
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Fetches the item data, queues every table through Add and returns the fetched data for
        /// further use.
        /// </summary>
        protected  IItemFullData AddFullItemInfo(IGeneralData source, string[] item_codes, InventoryTypeToInclude includeInventory = InventoryTypeToInclude.InventoryWithHU, bool currentDataSourceOnly = false)
        {
            var items = GetItemsInfo(source, item_codes, includeInventory, currentDataSourceOnly);
            Add(items);
            return items;
        }
    }
}
