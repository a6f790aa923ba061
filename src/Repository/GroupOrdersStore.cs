/*
 * Records, in the local store, which orders form a group under a group order id. Register writes
 * only once: if a row already exists for the id, the orders passed in are ignored and the stored
 * row is returned. IsGrouped decides from the id's prefix alone and never touches the store.
 */
using System;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.Services;


namespace DrateVex.Repository
{
    public class GroupOrdersStore : IOrderGrouping
    {
        private SQLiteDataStore GetStore()
        {
            var store = new SQLiteDataStore(AppInfo.LocalStoreFileName);
            store.AddType(typeof(GroupedOrders));
            store.CreateOrUpdateStore();
            return store;
        }
        public GroupedOrders Register(string order, string[] orders)
        {
            using (var store = GetStore())
            {
                if (store.Select<GroupedOrders>(order) == null)
                {
                    var newEntity = new GroupedOrders { Orderid = order, LastUpdated = DateTime.Now };
                    newEntity.SetOrders(orders);
                    store.Insert(newEntity);
                }

                return store.Select<GroupedOrders>(order);
            }
        }

        public GroupedOrders Find(string order)
        {
            using (var store = GetStore())
            {
                return store.Select<GroupedOrders>(order);
            }
        }

        public bool IsGrouped(string order)
        {
            // Null or empty ids count as not grouped. For example, "GRP-17" and "CONS_5" are
            // grouped, but "grp-17" is not, because StartsWith is case-sensitive.
            return !string.IsNullOrEmpty(order) && (order.StartsWith("GRP-") || order.StartsWith("CONS_"));
        }
    }
}
