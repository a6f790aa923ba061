/*
 * Merges inventory rows that agree on all eleven identifying fields into one row whose BaseQty is
 * the group's total.
 */
namespace DrateVex.Model
{
    using System.Collections.Generic;
    using System.Linq;

    using n = System.Tuple<string, string, System.DateTime?, string, string, string, string, string, string, string, bool>;

    public static class InventoryExtension
    {
        public static IList<Inventory> Combine(this IList<Inventory> inventory)
        {
            // Rows are grouped on a tuple of item, location, expiry, serial, unit, size, revision,
            // batch, colour, grade and the Virtual flag. A difference in any one of them keeps the
            // rows apart.
            var temp = inventory.GroupBy(t => new n(t.ItemCode, t.Location, t.ExpiryDate, t.SerialNo, t.Unit, t.Size, t.RevisionNo, t.BatchNo, t.Colour, t.Grade, t.Virtual)).Select(g => SumInventory(g));
            return temp.ToList();
        }

        static Inventory SumInventory(IEnumerable<Inventory> g)
        {
            // A one-row group returns the original object, not a copy.
            if (g.Count() == 1)
            {
                return g.First();
            }

            // The first row is cloned so the caller's rows keep their quantities. For example,
            // rows with 2 and 3 merge into a clone of the first with BaseQty 5.
            var i = g.First().Clone();
            i.BaseQty = g.Sum(t => t.BaseQty);
            return i;
        }
    }
}
