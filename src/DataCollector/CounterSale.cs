/*
 * Gathers one customer's data for collection. It fetches that customer's records and, when an id
 * is given, loads full item details for up to 200 of the customer's recent items, then adds the
 * customer records last.
 */
namespace DrateVex.DataCollector
{
    using System.Linq;

    using DrateVex.Interface;
    using DrateVex.Interfaces.Model;
    using DrateVex.Interfaces.Plugin;
    using DrateVex.Model;

    public class CounterSale : DataCollectorBase, IDataCollector
    {
        public CounterSale(IPlugin plugin, IDeviceInfo info) : base(plugin, info, false) { }

        public void AddData(string customerId)
        {
            ICustomer customer = this._plugin.GetInterface<ICustomer>();

            // The customer lookup runs with the id exactly as passed. Only the recent-items branch
            // below is guarded by the null-or-empty check.
            var customerInfo = customer.Get(customerId).ToArray();
            
            string[] customersRecentItems = new string[0];

            if (!string.IsNullOrEmpty(customerId))
            {
                // Take(200) caps the recent items, so a customer with 350 recent items yields only
                // the first 200.
                customersRecentItems = customer.GetCustomerRecentItems(customerId).Take(200).ToArray();

                if (customersRecentItems.Any())
                {
                    this.AddFullItemInfo(null, customersRecentItems, InventoryTypeToInclude.All100PercentBaseQty, false);
                }
            }

            this.Add(customerInfo);
        }
    }
}
