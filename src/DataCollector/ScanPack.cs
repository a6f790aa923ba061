/*
 * Gathers scan-pack data for an order. One plugin call returns its lines and inventory through out
 * parameters. Then all open headers, those lines and inventory, the order's cartons and full item
 * info for each distinct line item code are added in that order.
 */
using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using System.Collections.Generic;
using System.Linq;
using DrateVex.Interfaces.Core;
using DrateVex.Services;

namespace DrateVex.DataCollector
{
    public class ScanPack : DataCollectorBase, IDataCollector
    {
        public ScanPack(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, false)
        {

        }

        public void AddData(string order)
        {
            var scanpack = _plugin.GetInterface<IScanPackData>();
            IList<ScanPackLine> lines;
            IList<Inventory> inv;
            scanpack.GetOrderData(order, out lines, out inv);

            Add(scanpack.GetOpenHeaders().ToArray());
            Add(lines.ToArray());
            Add(inv.ToArray());

            Add(scanpack.GetCartons(order).ToArray());

            var items = (from i in lines select i.LineCode).Distinct().ToArray();
            AddFullItemInfo(null, items, InventoryTypeToInclude.All, false);
        }
    }
}
