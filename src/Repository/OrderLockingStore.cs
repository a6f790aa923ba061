/*
 * Records which user holds the lock on an order for a given category and order type, in the local
 * store. The three parts joined with ':' form the primary key, for example "SO1:PICK:STD". SetLock
 * overwrites any existing holder without checking it, and GetLock returns the row or null without
 * interpreting LastUpdated.
 */
using System;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.Services;


namespace DrateVex.Repository
{
    public class OrderLockingStore : IOrderLocking
    {
        private SQLiteDataStore Create()
        {
            var store = new SQLiteDataStore(AppInfo.LocalStoreFileName);
            store.AddType(typeof(OrderLocking));
            store.CreateOrUpdateStore();
            return store;
        }

        private string Combine(string orderid, string category, string ordertype)
        {
            // The parts are joined unchanged, and a null part becomes empty, so a ':' inside a
            // part can make two different triples share one key.
            return orderid + ":" + category + ":" + ordertype;
        }

        public OrderLocking GetLock(string order, string category, string ordertype)
        {
            using (var store = Create())
            {
                var key = Combine(order, category, ordertype);
                return store.Select<OrderLocking>(key);
            }
        }


        public void SetLock(string order, string category, string ordertype, string user)
        {
            // The whole row is replaced, and LastUpdated uses local time.
            var item = new OrderLocking { Orderid = Combine(order, category, ordertype), OrderUser = user, LastUpdated = DateTime.Now };
            using (var store = Create())
            {
                if (store.Select<OrderLocking>(item.Orderid) == null)
                {
                    store.Insert(item);
                }
                else
                {
                    store.Update(item);
                }
            }
        }
    }
}
