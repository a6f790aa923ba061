/*
 * Collects put-away data: the headers returned for the given value are stamped with that value as
 * their source location and added. Only when the value is non-empty are its lines added, along
 * with location-level item info.
 */
using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using System.Linq;

namespace DrateVex.DataCollector
{
    public class PutAway : DataCollectorBase, IDataCollector
    {
        public PutAway(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, true)
        {
        }

        public void AddData(string order)
        {
            var receive = _plugin.GetInterface<IPutAwayData>();
            var data = _plugin.GetInterface<IGeneralData>();
            var headers = receive.GetHeader(order).ToArray();
            foreach (var header in headers)
            {
                header.SourceLocation = order;
            }
            this.Add(headers);
            if (!string.IsNullOrEmpty(order))
            {
                var lines = receive.GetLines(order);
                // Distinct keeps each item code once even when several lines share it.
                var items = (from l in lines select l.ItemCode).Distinct().ToArray();
                Add(lines.ToArray());
                AddFullItemInfo(data, items, InventoryTypeToInclude.Location, false);
            }
        }
    }
}
