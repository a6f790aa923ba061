/*
 * Builds the dispatch dataset for a device: open dispatch headers and, when an order is chosen,
 * its lines, pick categories, notes and item details, all handed to the base class through Add.
 * AddData drives the flow. It filters the headers and may merge them per customer via GroupOrders,
 * which names each merged header with GetCombinedOrderName and registers its member orders with
 * the order-grouping service. Lock owners are refreshed on the listed headers before lines are
 * gathered. A selected grouped order is resolved back to its member headers, whose lines are
 * merged, categorised by CreateCategories and checked for inactive items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Services;
using DrateVex.Common;
using DrateVex.Common.Interfaces.Plugin;

namespace DrateVex.DataCollector
{
    public class Dispatch : DataCollectorBase, IDataCollector
    {
        /// <summary>
        /// Passed as the lock kind to both GetLock and SetLock below, so reading and setting a lock
        /// use the same key.
        /// </summary>
        public const string DISPATCH_LOCK = "DrateVex.Model.DispatchHeaderController";
        /// <summary>
        /// Prefix of every combined order name built by GetCombinedOrderName, followed by hex
        /// digits.
        /// </summary>
        public const string DISPATCH_ORDER_GROUPING = "GRP-";

        /// <summary>
        /// Passes false for TrackOnSaleCanIgnoreTracking, unlike the general-data and
        /// import-costing collectors.
        /// </summary>
        public Dispatch(IPlugin plugin, IDeviceInfo info) : base(plugin, info, TrackOnSaleCanIgnoreTracking: false)
        {
        }

        /// <summary>
        /// An empty or unmatched order yields only the header list, while a matched order also adds
        /// its lines, categories, notes and item info. Throws when a selected group cannot be fully
        /// resolved or the items include inactive ones.
        /// </summary>
        public void AddData(string order)
        {
            var dispatchdata = _plugin.GetInterface<IDispatchData>();
            var gendata = _plugin.GetInterface<IGeneralData>();
            var ordlock = Resolver.Resolve<IOrderLocking>();
            var grouping = Resolver.Resolve<IOrderGrouping>();
            var shouldGroupOrders = ProgramSettings.Instance.Dispatch_GroupOrders;
            // A grouped order name is not a real order, so an empty filter is passed instead; the
            // member headers are then looked up in this list further down.
            DispatchHeader[] opens = dispatchdata.GetOpenHeaders(grouping.IsGrouped(order) ? "" : order).ToArray();
            DispatchHeader[] groupedHeaders = null;

            //if Exclude customer set, filter out any orders with given customer excluded.
            var excluded = ProgramSettings.Instance.Dispatch_ExcludeCustomers;
            if (!string.IsNullOrEmpty(excluded))
            {
                // Both ';' and ',' separate customers, e.g. "ACME; Bolt" gives ACME and Bolt;
                // matching is exact and case-sensitive after trimming.
                var exclusions = excluded.Split(new[] {';', ','}).Select(t => t.Trim()).ToArray();
                opens = opens.Where(h => !exclusions.Contains(h.DeliveryCustomer.Trim())).ToArray();
            }

            if (shouldGroupOrders)
            {
                groupedHeaders = GroupOrders(opens);
            }
            else
            {
                // Without grouping, each header's DeliveryNotes is replaced by the consolidated
                // bins reported for its order. Any failure, including duplicate order numbers in
                // ToDictionary, is swallowed so the header list is still sent.
                try
                {
                    var consoData = Resolver.Resolve<IConsolidationTracking>();
                    var headerDictionary = opens.ToDictionary(t => t.OrderNumber);
                    consoData.UpdateOrderConsolidatedBins(headerDictionary.Keys.ToList(), (o, bins) => headerDictionary[o].DeliveryNotes = bins);
                }
                catch
                {
                    //ignore
                }
            }

            // Runs over the list that is sent to the device, so for a grouped customer the lock is
            // read on the combined order name.
            foreach (var header in groupedHeaders ?? opens)
            {
                // Cleared first so a value from the data source is not shown when no lock exists.
                header.InUseBy = "";
                var orderLock = ordlock.GetLock(header.OrderNumber, "", DISPATCH_LOCK);
                header.InUseBy = orderLock == null ? header.InUseBy : orderLock.OrderUser;
                // The current operator takes the lock only for the selected order, only when
                // nobody holds it and only when picking is not split by category; an existing lock
                // stays with its owner.
                if (!ProgramSettings.Instance.Dispatch_SplitPickingByCategory && orderLock == null && !string.IsNullOrEmpty(order) && header.OrderNumber == order)
                {
                    ordlock.SetLock(header.OrderNumber, "", DISPATCH_LOCK, _info.Operator.UserName);
                    header.InUseBy = _info.Operator.UserName;
                }
            }

            var combine = new List<DispatchHeader>();

            if (!string.IsNullOrEmpty(order))
            {
                // A plain order is found directly among the open headers; otherwise it may be a
                // combined name, resolved through the grouping registry.
                var targetOrder = opens.Where(t => t.OrderNumber == order).FirstOrDefault();
                if (targetOrder != null)
                    combine.Add(targetOrder);
                else if (groupedHeaders != null)
                {
                    targetOrder = groupedHeaders.Where(t => t.OrderNumber == order).FirstOrDefault();
                    if (targetOrder == null)
                        throw new Exception("Invalid or non existent order selected. " + order);
                    // Each member order must still be open; one missing member aborts the whole
                    // load.
                    var groupedOrders = grouping.Find(order).GetOrders();
                    foreach (var ordnum in groupedOrders)
                    {
                        var header = opens.Where(t => t.OrderNumber == ordnum).FirstOrDefault();
                        if (header == null)
                            throw new Exception("One or more orders are missing which are part of the grouped orders. Please refresh orders and try again. M/O:" + ordnum);
                        combine.Add(header);
                    }
                }
            }

            // The header list is added before any lines, whether or not an order was matched.
            Add(groupedHeaders ?? opens);

            // Notes and kit expansion are optional capabilities of the dispatch data; each is used
            // only when the object implements that interface.
            var note = dispatchdata as IOrderNotes;
            var kitting = dispatchdata as IDispatchKitting;
            if (combine.Any())
            {
                var notes = new List<TextLine>();
                var lines = new List<DispatchLine>();
                var itemCodes = new HashSet<string>();
                foreach (var one in combine)
                {
                    var orderLines = dispatchdata.GetHeaderLines(one.OrderNumber);
                    if (kitting != null)
                        lines.AddRange(kitting.Expand(orderLines));
                    else
                        lines.AddRange(orderLines);
                    if (note != null)
                        notes.AddRange(note.GetNotes(one.OrderNumber));
                }

                // Lines are merged when several orders are combined or the setting asks for it;
                // the merge key is item, warehouse and unit.
                if (combine.Count() > 1 || ProgramSettings.Instance.Dispatch_GroupOrderLines)
                {
                    // Descriptive fields come from the first line in each group; quantities are
                    // summed, and the earliest required date and lowest on-hand figure are kept.
                    // ReservedQty is the largest reserved figure less all temporary allocations,
                    // e.g. reserved 5 and 8 with allocations 2 and 1 gives 8 - 3 = 5.
                    lines = lines.GroupBy(t => new { t.LineCode, t.Warehouse, t.LineUnit }).Select(t => new DispatchLine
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
                        QuantityOnHand = t.Min(x => x.QuantityOnHand),
                        ReservedQty = t.Max(x => x.ReservedQty) - t.Sum(x => x.TmpAllocatedQty),
                        OriginalRequiredQty = t.Sum(x => x.OriginalRequiredQty),
                        PreviouslyDelivered = t.Sum(x => x.PreviouslyDelivered),
                        Warehouse = t.First().Warehouse
                    }).ToList();
                }

                //Reset Order Number to main order we are dispatching.
                lines.ForEach(t =>
                                  {
                                      itemCodes.Add(t.LineCode);
                                      t.OrderNumber = order; //This is important for the linescan to know the original order using given RS.
                                  });
                var items = itemCodes.ToArray();
                // Categories are built before the lines are added because CreateCategories
                // replaces null SplitCategory values on these same line objects.
                Add(CreateCategories(lines));
                Add(lines.ToArray());
                Add(notes.ToArray());
                // Item master stuff
                var headerPair = combine.First();
                // A single order gets its own general data, which requires the dispatch data to
                // implement ICanGetGeneralData; combined orders use the plugin-wide general data.
                var generalData = (combine.Count == 1) ? ((ICanGetGeneralData)dispatchdata).GetGeneralData(headerPair.OrderNumber) : gendata;
                var fullItemInfo = AddFullItemInfo(generalData, items, InventoryTypeToInclude.All, combine.Count == 1);
                var activeItems = fullItemInfo.Items.Select(t => t.ItemCode).Distinct();
                // Compares the distinct item codes that came back against the requested codes; any
                // difference lists the codes not returned in the error.
                if (activeItems.Count() != items.Count())
                    throw new Exception("The order contains inactive items. Please rectify order and try again. Inactive Item(s): (" + string.Join(",", items.Where(p => !activeItems.Contains(p))) + ")");
            }
        }

        /// <summary>
        /// Gives each line a pick category. With splitting on, a line keeps its own category;
        /// otherwise, or when its category is blank, it gets the configured default or
        /// "&lt;&lt;DEFAULT&gt;&gt;".
        /// </summary>
        internal static LineCategory[] CreateCategories(IList<DispatchLine> lines)
        {
            var categories = new HashSet<string>();

            if (ProgramSettings.Instance.Dispatch_SplitPickingByCategory)
            {
                foreach (var l in lines)
                {
                    if (String.IsNullOrEmpty(l.SplitCategory))
                        continue;

                    // Stored trimmed and upper-cased so the lookup ignores case and surrounding
                    // spaces, while the line's own spelling is what gets returned.
                    categories.Add(l.SplitCategory.Trim().ToUpper());
                }
            }

            // Keyed by item code, so when lines share a code the last one decides for all of them,
            // e.g. code A with categories "Cold" then "Dry" gives "Dry" to both.
            var catDictionary = new Dictionary<string, string>();
            foreach (var l in lines)
            {
                if (string.IsNullOrEmpty(l.SplitCategory))
                    l.SplitCategory = ""; //Null means empty, do not leave it null.

                if (categories.Contains(l.SplitCategory.Trim().ToUpper()))
                {
                    catDictionary[l.LineCode] = l.SplitCategory;
                }
                else
                {
                    catDictionary[l.LineCode] = String.IsNullOrEmpty(ProgramSettings.Instance.Dispatch_DefaultCategory)
                                                    ? "<<DEFAULT>>"
                                                    : ProgramSettings.Instance.Dispatch_DefaultCategory;
                }
            }

            return lines.Select(l => new LineCategory { LineId = l.LineId, PickCategory = catDictionary[l.LineCode] }).ToArray();
        }

        /// <summary>
        /// Merges open headers of the same delivery customer into one synthetic header; a customer
        /// with a single order keeps its original header. Groups appear in order of first
        /// appearance.
        /// </summary>
        internal static DispatchHeader[] GroupOrders(DispatchHeader[] headers)
        {
            var grouping = headers.GroupBy(t => t.DeliveryCustomer);
            var list = new List<DispatchHeader>();
            var ordergrp = Resolver.Resolve<IOrderGrouping>();
            foreach (var g in grouping)
            {
                if (g.Count() == 1)
                    list.Add(g.First());
                else
                {
                    var orders = g.Select(p => p.OrderNumber).ToArray();
                    // Dates take the earliest value across members; Custom, DeliveryStatus and
                    // DeliveryNotes take the first non-empty value; the customer label lists the
                    // members, e.g. "Acme (100, 101)".
                    var header = new DispatchHeader
                    {
                        OrderNumber = GetCombinedOrderName(g.Select(t => t.OrderNumber)),
                        RequiredDate = g.Min(t => t.RequiredDate),
                        DeliveryCustomer = g.First().DeliveryCustomer + " (" + String.Join(", ", orders) + ")",
                        DeliveryDate = g.Min(t => t.DeliveryDate),
                        Grouped = true,
                        GroupedOrders = String.Join(";", orders),
                        Custom = g.Where(t => !String.IsNullOrEmpty(t.Custom)).Select(t => t.Custom).FirstOrDefault(),
                        DeliveryStatus = g.Where(t => !String.IsNullOrEmpty(t.DeliveryStatus)).Select(t => t.DeliveryStatus).FirstOrDefault(),
                        DeliveryNotes = g.Where(t => !String.IsNullOrEmpty(t.DeliveryNotes)).Select(t => t.DeliveryNotes).FirstOrDefault()
                    };

                    // Registration lets AddData later map the combined name back to its member
                    // orders via Find.
                    ordergrp.Register(header.OrderNumber, orders);
                    list.Add(header);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// A single order keeps its own number. Otherwise the numbers are sorted and joined, e.g.
        /// 102 and 101 give "101-102", so input order does not change the text whose hash follows
        /// the prefix in hex.
        /// </summary>
        internal static string GetCombinedOrderName(IEnumerable<string> orders)
        {
            if (orders.Count() == 1)
                return orders.First();

            var orderstring = string.Join("-", orders.OrderBy(t => t).ToArray());
            return String.Format("{0}{1:X}", DISPATCH_ORDER_GROUPING, orderstring.GetHashCode());
        }
    }
}
