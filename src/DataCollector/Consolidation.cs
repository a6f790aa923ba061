/*
 * Builds the data set for consolidating several customer orders under one grouped order id.
 * AddData resolves or registers that grouped order and reads the header and lines from the
 * plugin's consolidation source. It merges repeated lines per order and subtracts quantities
 * already tracked as consolidated. It then merges the lines across orders and splits each item's
 * stock into consolidation, pick-face and other quantities using the location flags. The header,
 * the lines still needing stock, and the item data are queued in that order through the base
 * collector's Add methods.
 */
using DrateVex.Common.Interfaces.Plugin;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interface.Model;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Repository;
using DrateVex.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrateVex.DataCollector
{
    public class Consolidation : DataCollectorBase, IDataCollector
    {
        public const string CONSOLIDATION_ORDER_PREFIX = "CONS_";

        /// <summary>
        /// Passing true makes the base collector clear tracking bits on items flagged
        /// TrackOnSaleCanIgnoreTracking.
        /// </summary>
        public Consolidation(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, true) { }

        public void AddData(string combinedOrders)
        {
            var source = _plugin.GetInterface<IConsolidationData>();
            var generalData = _plugin.GetInterface<IGeneralData>();

            // This must run first, because the grouped order's Orderid becomes the header's order
            // number and its CustomersOrders choose which source lines are read.
            var groupedOrder = GroupUngroupConsolidationOrder(combinedOrders);

            var headers = new[] {source.GetHeader() };
            headers[0].OrderNumber = groupedOrder.Orderid;

            var lines = source.GetLines(groupedOrder.CustomersOrders).ToArray();
            // Repeats of one item and warehouse within an order are merged before the tracking
            // lookup, which is keyed by order, item and warehouse; otherwise the
            // already-consolidated quantity would be subtracted once per duplicate line.
            lines = GroupOrderLinesWithSameWarehouseAndItemCode(lines).ToArray();
            lines = UpdateAlreadyConsolidatedLineItemsQuantities(lines);


            // Only item codes with remaining quantity are fetched, so lines without remaining
            // quantity get no stock, keep OtherQty at zero and are dropped at the final filter.
            var itemCodes = lines.Where(t => t.RequiredQty > 0.0).Select(l => l.LineCode).Distinct().ToArray();
            // A null source makes the base use the plugin's IGeneralData.
            var items = GetItemsInfo(null, itemCodes, InventoryTypeToInclude.InventoryWithHU, false);

            var warehouses = lines.Select(t => t.Warehouse).Distinct();

            // ToDictionary throws if two locations share a code; only warehouses used by the lines
            // are loaded.
            var locations = new LocationDataStore()
                                    .GetAll()
                                    .Where(t => warehouses.Contains(LocationHelper.Warehouse(t)))
                                    .ToDictionary(t => t.Location, x => (LocationFlags)x.Flags);

            // Lines are merged across orders before stock is assigned, so stock is counted and
            // deducted once for the merged line, not once per order.
            lines = GroupLinesWithSameWarehouseAndItemCode(headers[0].OrderNumber, lines).ToArray();

            lines = AssignConsolidationQuantities(lines, items.Inventory, locations);
            foreach (var l in lines)
                l.OrderNumber = groupedOrder.Orderid;

            // This runs after the assignment, which needs all stock. It drops inventory in
            // locations whose flags share any bit with CONSOLIDATION_AREA_AND_PICKFACE; locations
            // missing from the dictionary count as no flags and are kept.
            items.Inventory = items.Inventory.Where(t => ((locations.ContainsKey(t.Location) ? (int)locations[t.Location] : 0) & Constants.CONSOLIDATION_AREA_AND_PICKFACE) == 0).ToList();
            Add(headers);
            // Only lines that still need a positive quantity and have stock outside consolidation
            // and pick-face locations are queued.
            Add(lines
                .Where(t => t.RequiredQty > 0.0 && t.OtherQty > 0.0).ToArray());

            Add(items);
        }

        /// <summary>
        /// An input that is already a grouping id must be found, or an exception is thrown. Any
        /// other input becomes CONS_ plus its hash as eight hex digits; for example, hash 0x1A2B
        /// gives CONS_00001A2B. An existing registration is reused, otherwise the split order list
        /// is registered under that id.
        /// </summary>
        private GroupedOrders GroupUngroupConsolidationOrder(string combinedOrders)
        {
            IOrderGrouping grouping = Resolver.Resolve<IOrderGrouping>();

            GroupedOrders groupedOrder = null;
            if (grouping.IsGrouped(combinedOrders))
            {
                groupedOrder = grouping.Find(combinedOrders);
                if (groupedOrder == null)
                    throw new Exception("Unable to find grouped order!");
            }
            else
            {
                var orderId = CONSOLIDATION_ORDER_PREFIX + combinedOrders.GetHashCode().ToString("X8");
                groupedOrder = grouping.Find(orderId);
                if (groupedOrder == null)
                    groupedOrder = grouping.Register(orderId, Model.GroupedOrders.Split(combinedOrders));
            }


            return groupedOrder;
        }

        /// <summary>
        /// Changes and returns the same array. When no IConsolidationTracking resolves, nothing is
        /// subtracted. TotalRequiredQty is reset to the remaining RequiredQty.
        /// </summary>
        private ConsolidationLines[] UpdateAlreadyConsolidatedLineItemsQuantities(ConsolidationLines[] lines)
        {
            var cons = Resolver.Resolve(typeof(IConsolidationTracking)) as IConsolidationTracking;
            foreach(var line in lines)
            {
                var alreadyDone = cons?.GetConsolidatedQty(line.OrderNumber, line.LineCode, line.Warehouse) ?? 0;
                line.RequiredQty = line.RequiredQty - alreadyDone;
                line.TotalRequiredQty = line.RequiredQty;
            }
            return lines;
        }

        /// <summary>
        /// Stock adds onto each line's existing quantities, and a location flagged as both
        /// consolidation and pick-face counts as consolidation. Example: 10 required, 3 in
        /// consolidation, 4 in pick-face and 5 elsewhere gives TotalRequiredQty max(10-7,0)=3 and
        /// RequiredQty min(3,10)=3, unless the exclude setting is on.
        /// </summary>
        private ConsolidationLines[] AssignConsolidationQuantities(ConsolidationLines[] lines, IList<Inventory> inventory, Dictionary<string, LocationFlags> locations)
        {
            foreach(var line in lines)
            { 
                inventory.Where(t => t.ItemCode == line.LineCode).Aggregate(line, (acc, item) =>
                {
                    var loc = locations.ContainsKey(item.Location) ? locations[item.Location] : 0;
                    if (loc.HasFlag(LocationFlags.LOCATION_FLAG_CONSOLIDATION))
                        acc.ConsolidationQty += item.BaseQty;
                    else if (loc.HasFlag(LocationFlags.LOCATION_FLAG_PICKFACE))
                        acc.PickFaceQty += item.BaseQty;
                    else
                        acc.OtherQty += item.BaseQty;
                    return acc;
                });
                if (!ProgramSettings.Instance.Consolidation_Exclude_Inventory_PickFace) {
                    line.TotalRequiredQty = Math.Max(line.TotalRequiredQty - ( line.PickFaceQty + line.ConsolidationQty), 0);
                    line.RequiredQty = Math.Min(line.TotalRequiredQty, line.RequiredQty);
                }
            }

            return lines;
        }

        /// <summary>
        /// Merges lines across orders by item and warehouse under the given order id; quantities
        /// are summed, and the description and unit come from the first line of each group.
        /// </summary>
        private IEnumerable<ConsolidationLines> GroupLinesWithSameWarehouseAndItemCode(string order, IEnumerable<ConsolidationLines> lines)
        {
            return lines.GroupBy(t => new { t.LineCode, t.Warehouse })
                    .Select(l =>
                    new ConsolidationLines()
                    {
                        LineCode = l.Key.LineCode,
                        Warehouse = l.Key.Warehouse,
                        ConsolidationQty = l.Sum(t => t.ConsolidationQty),
                        OrderNumber = order,
                        LineDescription = l.First().LineDescription,
                        LineUnit = l.First().LineUnit,
                        OtherQty = l.Sum(t => t.OtherQty),
                        PickFaceQty = l.Sum(t => t.PickFaceQty),
                        RequiredQty = l.Sum(t => t.RequiredQty),
                        TotalRequiredQty = l.Sum(t => t.TotalRequiredQty)
                    });
        }

        /// <summary>
        /// Same merge as above, but the order number stays in the key, so lines of different orders
        /// remain separate.
        /// </summary>
        private IEnumerable<ConsolidationLines> GroupOrderLinesWithSameWarehouseAndItemCode(IEnumerable<ConsolidationLines> lines)
        {
            return lines.GroupBy(t => new { t.OrderNumber, t.LineCode, t.Warehouse })
                    .Select(l =>
                    new ConsolidationLines()
                    {
                        LineCode = l.Key.LineCode,
                        Warehouse = l.Key.Warehouse,
                        ConsolidationQty = l.Sum(t => t.ConsolidationQty),
                        OrderNumber = l.Key.OrderNumber,
                        LineDescription = l.First().LineDescription,
                        LineUnit = l.First().LineUnit,
                        OtherQty = l.Sum(t => t.OtherQty),
                        PickFaceQty = l.Sum(t => t.PickFaceQty),
                        RequiredQty = l.Sum(t => t.RequiredQty),
                        TotalRequiredQty = l.Sum(t => t.TotalRequiredQty)
                    });
        }

        /// <summary>
        /// False for null or empty ids; true when the id starts with the dispatch grouping prefix
        /// or CONS_.
        /// </summary>
        internal static bool IsGroupedOrder(string order)
        {
            return !string.IsNullOrEmpty(order) && (order.StartsWith(Dispatch.DISPATCH_ORDER_GROUPING) || order.StartsWith(CONSOLIDATION_ORDER_PREFIX));
        }
    }
}
