/*
 * Reads and sets an order lock keyed by order, category and order type; setting the lock also
 * records the user.
 */
using DrateVex.Model;

namespace DrateVex.Services
{
    public interface IOrderLocking
    {
        OrderLocking GetLock(string order, string category, string ordertype);

        void SetLock(string order, string category, string ordertype, string user);
    }
}
