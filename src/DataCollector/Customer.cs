/*
 * Collects every customer record through the plugin's ICustomer interface. The customerId argument
 * is not read, and true is passed to the base constructor where the single-customer collector
 * passes false.
 */
namespace DrateVex.DataCollector
{
    using System.Linq;

    using DrateVex.Interface;
    using DrateVex.Interfaces.Model;
    using DrateVex.Interfaces.Plugin;
    using DrateVex.Model;

    public class Customer : DataCollectorBase, IDataCollector
    {
        public Customer(IPlugin plugin, IDeviceInfo info) : base(plugin, info, true) { }

        public void AddData(string customerId)
        {
            var customer = this._plugin.GetInterface<ICustomer>();
            
            this.Add(customer.Get().ToArray());
        }
    }
}
