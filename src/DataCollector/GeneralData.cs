/*
 * Sends the device the operators of its device group, every location tagged with a warehouse
 * number, and the list of those warehouses. Numbers are assigned per site in order of first
 * appearance, starting at 1.
 */
using System.Collections.Generic;
using DrateVex.Interface;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Services;
using System.Linq;

namespace DrateVex.DataCollector
{
    public class GeneralData : DataCollectorBase, IDataCollector
    {
        public GeneralData(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, TrackOnSaleCanIgnoreTracking: true)
        {
        }

        public void AddData(string order = "")
        {
            Add(Resolver.Resolve<IOperators>().GetAll(false, Resolver.Resolve<IDevices>().Get(_info.Serial).Grouping).ToArray());

            var locations = Resolver.Resolve<ILocations>().GetAll(false);

            // Sites X, Y, X get 1, 2, 1; the same map then builds the warehouse list, so its IDs
            // match the locations.
            Dictionary<string, int> warehouses = new Dictionary<string, int>();
            int start = 1;
            foreach (var l in locations)
            {
                var site = LocationHelper.ExtractSite(l.Location);
                if (!warehouses.ContainsKey(site))
                {
                    warehouses[site] = start++;
                }

                l.WarehouseID = warehouses[site];
            }

            Add(locations.ToArray());

            Add(warehouses.Keys.Select(t => new LocationWarehouse() { WarehouseID = warehouses[t], Warehouse = t }).ToArray());
        }
    }
}
