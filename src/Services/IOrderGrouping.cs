/*
 * Registers an order together with a set of orders as a group, and finds or tests an order's
 * group.
 */
using DrateVex.Model;

namespace DrateVex.Services
{
    public interface IOrderGrouping
    {
        GroupedOrders Register(string order, string[] orders);

        GroupedOrders Find(string order);

        bool IsGrouped(string order);
    }
}
