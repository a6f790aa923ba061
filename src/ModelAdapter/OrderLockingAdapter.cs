/*
 * Records and queries which employee holds the lock on an order in a given category, using the
 * OSTDEF_BCR_INTERLOCK_ORDERS table.
 */
using DrateVex.Model;
using DrateVex.DbAdapter;
using DrateVex.Utility;
using System;

namespace DrateVex.ModelAdapter
{
    class OrderLockingAdapter : BaseAdapter
    {
        internal OrderLockingAdapter(IDbAdapter a) : base(a)
        {
        }

        internal string IsLocked(string order, string category, string type)
        {
            OstDef_BCR_Interlock_Orders[] orders = Adapter.PopulateWithCondition<OstDef_BCR_Interlock_Orders>("ORDERNO=@o and CATEGORY=@c", CreateParameter("@o", order), CreateParameter("@c", category));
            // An empty string means no lock; otherwise the employee on the first matching row is
            // returned.
            if (orders.Length == 0) return "";
            return orders[0].Employee;
        }


        internal string Lock(string order, string category, string type, string bcr, string user)
        {
            // UPDATE OR INSERT with MATCHING overwrites the row for the same order, delivery 0 and
            // category, so a later call replaces the holder; REQUESTED gets today's date without a
            // time.
            Adapter.ExecuteNonQuery("UPDATE or insert INTO OSTDEF_BCR_INTERLOCK_ORDERS (ORDERNO,DELIVERYNO,CATEGORY,EMPLOYEE, BCR,REQUESTED) VALUES(@o,@d,@c,@emp,@bcr,@req) MATCHING(ORDERNO,DELIVERYNO,CATEGORY)",
                CreateParameter("@o", order), 
                CreateParameter("@d",0), 
                CreateParameter("@c",category), 
                CreateParameter("@emp",user), 
                CreateParameter("@bcr", bcr),
                CreateParameter("@req", DateTime.Today));

            return "ok";
        }
    }
}
