/*
 * Sends the device the open import costing orders and, when an order is named, its lines, item
 * details and batch counter. Lines may first be merged by item and warehouse, and the item codes
 * of the resulting lines drive the item lookup.
 */
using System.Linq;
using DrateVex.Common;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Repository;

namespace DrateVex.DataCollector
{
    public class ImportCosting : DataCollectorBase, IDataCollector
    {
        public ImportCosting(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, TrackOnSaleCanIgnoreTracking: true)
        {
        }

        /// <summary>
        /// The order list is always added; an empty order stops there.
        /// </summary>
        public void AddData(string order)
        {
            var import = _plugin.GetInterface<IImportCostingData>();
            _plugin.GetInterface<IGeneralData>();

            var orders = import.GetOpenOrders().ToList();

            Add(orders.ToArray());

            if (!string.IsNullOrEmpty(order))
            {
                var lines = import.GetOrderLines(order);

                // Merged lines take their LineId from the item-and-warehouse key, so the id no
                // longer names one source line; quantities are summed and other fields come from
                // the first line.
                if (ProgramSettings.Instance.ImportCosting_GroupLinesByItemCode)
                {
                    // Consolidate lines be same item code, and warehouse
                    lines = lines.GroupBy(t => Util.CreateItemCodeWarehouseGroupKey(t.LineCode, t.Warehouse)).Select(t => new ImportCostingLines
                                                                                                                              {
                                                                                                                                  LineCode = t.First().LineCode,
                                                                                                                                  LineId = t.Key,
                                                                                                                                  LineDescription = t.First().LineDescription,
                                                                                                                                  LineNumber = t.First().LineNumber,
                                                                                                                                  LineType = t.First().LineType,
                                                                                                                                  LineUnit = t.First().LineUnit,
                                                                                                                                  OrderNumber = t.First().OrderNumber,
                                                                                                                                  OrderQty = t.Sum(x => x.OrderQty),
                                                                                                                                  RemainingQty = t.Sum(x => x.RemainingQty),
                                                                                                                                  Warehouse = t.First().Warehouse
                                                                                                                              }).ToList();
                }

                // Distinct codes, so a code appearing on several lines is looked up once.
                var items = lines.Select(l => l.LineCode).Distinct().ToArray();

                Add(lines.ToArray());
                // General data is passed as null when the import data does not implement
                // ICanGetGeneralData.
                AddFullItemInfo((import as ICanGetGeneralData)?.GetGeneralData(order), items, InventoryTypeToInclude.All, true);
                // Any failure reading the batch counter is swallowed, so the order still loads
                // without that metadata; a missing counter is sent as an empty string.
                try
                {
                    Add(new[]
                            {
                                new OrderMetaData()
                                    {
                                        MetaKey = "BATCH-COUNTER",
                                        MetaValue = new BatchNumberTrackingDataStore().Find(order) ?? ""
                                    }
                            });
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
