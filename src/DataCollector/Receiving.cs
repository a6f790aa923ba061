/*
 * Builds receiving data. Open orders are always added, minus any whose supplier is in the
 * exclusion setting. When an order is given, its lines follow (optionally merged per item code and
 * warehouse), then item info, notes and a batch counter entry. Optional plugin features are
 * detected by casting the receival interface.
 */
using System;
using System.Linq;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Repository;
using DrateVex.Common;

namespace DrateVex.DataCollector
{
    public class Receiving : DataCollectorBase, IDataCollector
    {
        public Receiving(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, true)
        {
        }

        public void AddData(string order)
        {
            var receive = _plugin.GetInterface<IReceivalData>();
            var orders = receive.GetOpenOrders();
            if(!string.IsNullOrEmpty(ProgramSettings.Instance.Receive_ExcludeSuppliers ))
            {
                // The setting may separate suppliers with semicolons or commas, and entries are
                // trimmed, so "A; B" excludes both A and B. Matching is exact and case-sensitive.
                var suppliers = ProgramSettings.Instance.Receive_ExcludeSuppliers.Split(new char[] { ';', ',' }).Select<string, string>(t => { return t.Trim(); }).ToArray();
                orders = orders.Where<ReceiveHeader>(h => { return !suppliers.Contains<string>(h.Supplier.Trim()); }).ToArray();
            }
            Add(orders.ToArray());
            if (!string.IsNullOrEmpty(order))
            {
                var lines = receive.GetOrderLines(order);
                if (ProgramSettings.Instance.Receive_GroupLinesByItemCode)
                {
                    // Lines sharing item code and warehouse collapse into one. Quantities are
                    // summed, the earliest required date is kept, other fields come from the first
                    // line, and the group key becomes the LineId. For example, lines of 5 and 3
                    // give one line of 8.
                    lines = lines.GroupBy(t => Util.CreateItemCodeWarehouseGroupKey(t.LineCode, t.Warehouse)).Select(t => new Model.ReceiveLines
                      {
                          LineCode = t.First().LineCode,
                          Warehouse = t.First().Warehouse,
                          LineId = t.Key,
                          LineDescription = t.First().LineDescription,
                          LineNumber = t.First().LineNumber,
                          LineType = t.First().LineType,
                          LineUnit = t.First().LineUnit,
                          OrderNumber = t.First().OrderNumber,
                          OrderQty = t.Sum(x => x.OrderQty),
                          RemainingQty = t.Sum(x => x.RemainingQty),
                          RequiredDate = t.Min(x => x.RequiredDate)
                      }).ToList();
                }
                var itemCodes = (from l in lines select l.LineCode).Distinct().ToArray();
                Add(lines.ToArray());

                AddFullItemInfo(((receive as ICanGetGeneralData)?.GetGeneralData(order)), itemCodes, InventoryTypeToInclude.LocationAndStatus, true);
                var notes = receive as IOrderNotes;
                if (notes != null)
                {
                    Add(notes.GetNotes(order).ToArray());
                }
                // Any failure reading the batch counter is swallowed, so the data already added is
                // still returned. A missing counter is sent as an empty string.
                try
                {
                    var batchTracking = new BatchNumberTrackingDataStore();
                    Add(new Model.OrderMetaData[] { new Model.OrderMetaData { MetaKey = "BATCH-COUNTER", MetaValue = batchTracking.Find(order) ?? "" } });
                }
                catch (Exception)
                {
                    
                }

            }

        }
    }
}
