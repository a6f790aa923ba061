using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using DrateVex.Config;

namespace DrateVex.DataCollector
{
    /// <summary>
    /// Builds the pick list for the picking screen, and when an order is selected also its lines,
    /// categories and item data, locking that order to the current operator.
    /// </summary>
    public class PickToLocation : DataCollectorBase, IDataCollector
    {
        public PickToLocation(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, false)
        {
        }

        public void AddData(string order)
        {
            var dispatch = _plugin.GetInterface<IDispatchPickToLocation>();
            _plugin.GetInterface<IGeneralData>();
            var locking = Resolver.Resolve<IOrderLocking>();
            var orderGrouping = Resolver.Resolve<IOrderGrouping>();
            var groupOrders = ProgramSettings.Instance.Dispatch_GroupOrders;

            // Get all headers
            var headers = dispatch.GetOpenHeaders(orderGrouping.IsGrouped(order) ? "" : order).ToArray();
            DispatchHeader[] groupedHeaders = null;

            // If we need to exclude any customers then let's do it
            var custToExclude = ProgramSettings.Instance.Dispatch_ExcludeCustomers;
            if (!string.IsNullOrEmpty(custToExclude))
            {
                // Names may be separated by ';' or ',' with surrounding spaces, so "A; B" excludes
                // both "A" and "B".
                string[] customers = custToExclude.Split(new char[] { ';', ',' }).Select<string, string>((string t) => { return t.Trim(); }).ToArray();
                headers = headers.Where<DispatchHeader>((DispatchHeader h) => { return !customers.Contains<string>(h.DeliveryCustomer.Trim()); }).ToArray();
            }

            // Set the lock if no lock present
            // the reason for doing this is that this prevents picking separate
            // orders that have been grouped into one right now. It is however only needed
            // when we are grouping orders :)
            if (groupOrders)
            {
                groupedHeaders = Dispatch.GroupOrders(headers);
            }

            // Each header is cleared and then given the current lock owner, so a lock that has
            // been released no longer shows as in use.
            foreach (var header in (groupedHeaders ?? headers))
            {
                header.InUseBy = "";

                // Then we see if the main lock has been set
                var orderLock = locking.GetLock(header.OrderNumber, "", Dispatch.DISPATCH_LOCK);
                header.InUseBy = orderLock == null ? header.InUseBy : orderLock.OrderUser;
                // A lock is only taken when split picking by category is off, nobody else holds
                // it, and this header is the one the device asked for.
                if (!ProgramSettings.Instance.Dispatch_SplitPickingByCategory &&
                    orderLock == null && !string.IsNullOrEmpty(order) && header.OrderNumber == order)
                {
                    locking.SetLock(header.OrderNumber, "", Dispatch.DISPATCH_LOCK, _info.Operator.UserName);
                    header.InUseBy = _info.Operator.UserName;
                }

            }

            // Grouped taret orders are orders which can potentioally be order which are grouped with another order
            var groupedTargetOrders = new List<DispatchHeader>();
            if (!string.IsNullOrEmpty(order))
            {
                // We first try to locate the order in current collection and add it to list
                var targetOrder = headers.Where(t => t.OrderNumber == order).FirstOrDefault();
                // A plain order is found directly, and a grouped order is never checked here
                // because it is not among the headers.
                if (targetOrder != null)
                {
                    groupedTargetOrders.Add(targetOrder);
                }
                // If the order is grouped
                else if (groupedHeaders != null)
                {
                    targetOrder = groupedHeaders.Where(t => t.OrderNumber == order).FirstOrDefault();
                    if (targetOrder == null)
                    {
                        // A selected order that is neither open nor a known group stops the whole
                        // collection, so the device sees the failure.
                        throw new Exception("Invalid or non existent order selected. " + order);
                    }

                    // If we did find the grouped order we locate all other M/Orders which were part of the group
                    // and add them to the headers
                    var groupedOrders = orderGrouping.Find(order).GetOrders();
                    foreach (var ordnum in groupedOrders)
                    {
                        var header = headers.Where(t => t.OrderNumber == ordnum).FirstOrDefault();
                        // If we don't find any order that is part of the group then we have to throw this exception
                        if (header == null)
                        {
                            // Every member of a group must still be open, otherwise the combined
                            // quantities would be short, so a missing one aborts.
                            throw new Exception("One or more orders are missing which are part of the grouped orders. Please refresh orders and try again. M/O:" + ordnum);
                        }
                        groupedTargetOrders.Add(header);
                    }
                }
            }

            Add<DispatchHeader>(groupedHeaders ?? headers);

            if (groupedTargetOrders.Any())
            {
                // We need to create categories here
                var lines = new List<DispatchLine>();
                var itemCodes = new HashSet<string>();
                // Add lines of respective sales orders
                foreach (var header in groupedTargetOrders)
                {
                    lines.AddRange(dispatch.GetHeaderLines(header.OrderNumber));
                }

                //If there are any other orders with other order numbers we need to group them
                if (headers.Count() > 1)
                {
                    // Lines with the same item, warehouse and unit are merged into one, with
                    // quantities summed and the earliest required date kept; lines for 3 and 2
                    // units of one item become one line for 5.
                    lines = lines.GroupBy(t => new { t.LineCode, t.Warehouse, t.LineUnit })
                       .Select(t => new Model.DispatchLine
                       {
                           LineCode = t.First().LineCode,
                           LineDescription = t.First().LineDescription,
                           LineId = t.First().LineId,
                           LineNumber = t.First().LineNumber,
                           LineType = t.First().LineType,
                           LineUnit = t.First().LineUnit,
                           OrderNumber = t.First().OrderNumber,
                           OrderQty = t.Sum(x => x.OrderQty),
                           RequiredQty = t.Sum(x => x.RequiredQty),
                           RequiredDate = t.Min(x => x.RequiredDate),
                           Warehouse = t.First().Warehouse
                       }).ToList();
                }

                // Every line is relabelled with the requested number, which may be a group number,
                // so the device treats them as a single order.
                lines.ForEach(t => { itemCodes.Add(t.LineCode); t.OrderNumber = order; });
                var items = itemCodes.ToArray();

                // Lets create the categories
                Add<LineCategory>(Dispatch.CreateCategories(lines));

                // Then add lines. These must be added before the item info because other wise categories wont assign properly
                Add<DispatchLine>(lines.ToArray());

                // We need to add full item information now
                AddFullItemInfo(null, items, InventoryTypeToInclude.Blocked, !groupOrders);
            }
        }
    }
}
