/*
 * Stores the member orders of a grouped order as one semicolon-joined text of up to 500
 * characters. Static Combine and Split convert between the list and that text, and the instance
 * methods apply them to CustomersOrders.
 */
namespace DrateVex.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using OpenNETCF.ORM;

    [Entity(KeyScheme.None)]
    public class GroupedOrders
    {
        [Field(Length = 100, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string Orderid { get; set; }

        /// <summary>
        /// Separated by a semicolon.
        /// </summary>
        [Field(Length = 500)]
        public string CustomersOrders { get; set; }

        [Field]
        public DateTime LastUpdated { get; set; }
        
        /// <summary>
        /// There is no escaping, so an order containing ';' would come back from Split as two
        /// orders.
        /// </summary>
        public static string Combine(IEnumerable<string> orders)
        {
            return String.Join(";", orders);
        }
            
        /// <summary>
        /// Null or empty input gives an empty array, and empty segments are dropped. For example,
        /// "A;;B" gives ["A", "B"].
        /// </summary>
        public static string[] Split(string order)
        {
            if (!String.IsNullOrEmpty(order))
            {
                return order.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }

            return new string[0];
        }

        public void SetOrders(IEnumerable<string> orders)
        {
            this.CustomersOrders = GroupedOrders.Combine(orders);
        }

        public string[] GetOrders()
        {
            return GroupedOrders.Split(this.CustomersOrders);
        } 
    }
}
