using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;
using DrateVex.Services;
using System.Linq;

namespace DrateVex.DataCollector
{
    /// <summary>
    /// Collects what the item enquiry screen needs for one scanned value, treating it first as an
    /// item barcode and only then as a location.
    /// </summary>
    public class ItemEnquiry : DataCollectorBase, IDataCollector
    {
        public ItemEnquiry(IPlugin plugin, IDeviceInfo info)
            : base(plugin, info, false)
        {
        }

        public void AddData(string barcode)
        {
            var data = this._plugin.GetInterface<IGeneralData>();

            // First we try to locate item by barcode
            var items = (from t in data.FindItemsByBarcode(barcode) select t.ItemCode).Distinct().ToArray();

            // If we were succesfull and found an item then
            // we need to serach for more info.
            if (items.Any())
            {
                // Only the location-level inventory is requested here, unlike the location branch,
                // which asks for blocked inventory and then all inventory types for the items
                // found.
                AddFullItemInfo(data, items, InventoryTypeToInclude.Location, false);
            }
            // If not found, we try to locate by location
            else
            {
                // We get our location object from id (location or barcode)
                var location = Resolver.Resolve<ILocations>().FindByBarcodeOrLocation(barcode);
                // A value that matches neither an item nor a location adds nothing at all, so the
                // device gets an empty result rather than an error.
                if (location != null)
                {
                    // We get all inventory by location
                    var totals = data.GetInventoryByLocation(location.Location, InventoryTypeToInclude.Blocked)
                                    .Combine()
                                    .ToArray();

                    // We find all unique item codes
                    var tempItems = (from t in totals select t.ItemCode).Distinct().ToArray();

                    // We add the location
                    Add(new DrateVex.Model.OrderLocations[] { new DrateVex.Model.OrderLocations { Location = location.Location } });

                    // and the total inventory for that location
                    Add(totals);

                    // If we find items then we need more data on them
                    // if not we just return lcoation object and any inventory.
                    if (tempItems.Any())
                    {
                        // We get all information available on the items
                        // without grouping by location as the location
                        // inventory totals are already returned
                        this.Add(data.GetItemsWithFullInfo(tempItems, InventoryTypeToInclude.All, false));
                    }
                }
            }
        }
    }
}
