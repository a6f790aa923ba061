/*
 * Compares two picks, or a pick and an inventory record, under flags that can skip location, unit,
 * batch or expiry, and copies a pick into a new inventory record. Item code, colour, grade, size,
 * revision and serial number are always compared.
 */
using System;

namespace DrateVex.Model
{
    class PickHelper
    {

        /// <summary>
        /// Values are powers of two so they combine with |; IgnoreDates equals IgnoreExpiry, and
        /// AvoidItemLabel is read by neither Equals.
        /// </summary>
        [Flags]
        internal enum Compare
        {
            IgnoreNone = 0,
            IgnoreLocation = 1,
            IgnoreUnit = 2,
            IgnoreExpiry = 4,
            IgnoreBatch = 8,
            IgnoreDates = IgnoreExpiry,
            AvoidItemLabel = 16
        }

        /// <summary>
        /// Returns false at the first differing field. Strings use ==, which is ordinal and treats
        /// null and empty as different. Example: IgnoreLocation | IgnoreBatch lets picks from
        /// different bins and batches match when all else agrees.
        /// </summary>
        internal static bool Equals(IPick m, IPick n, Compare comparison)
        {
            // A zero bit means the check runs; warehouse and location are skipped together.
            if ((comparison & Compare.IgnoreLocation) == 0)
            {
                if (m.Warehouse != n.Warehouse) return false;
                if (m.Location != n.Location) return false;
            }
            if ((comparison & Compare.IgnoreUnit) == 0 && m.ItemUnit != n.ItemUnit) return false;
            if (m.ItemCode != n.ItemCode) return false;
            if (m.ItemColour != n.ItemColour) return false;
            if (m.ItemGrade != n.ItemGrade) return false;
            if (m.ItemSize != n.ItemSize) return false;
            if (m.RevisionNo != n.RevisionNo) return false;
            if ((comparison & Compare.IgnoreBatch) == 0 && m.BatchNo != n.BatchNo) return false;
            if ((comparison & Compare.IgnoreExpiry) == 0)
            {
                DateTime? x = m.ExpiryDate;
                DateTime? y = n.ExpiryDate;
                // Dates match only when both are null or both hold the same value; one null and
                // one set is a mismatch.
                if (x.HasValue != y.HasValue || x.HasValue && x.Value != y.Value) return false;
            }
            if (m.SerialNo != n.SerialNo) return false;
            return true;
        }

        /// <summary>
        /// Same rules as above, with Warehouse, Location and ItemUnit checked against
        /// WarehouseCode, LocationCode and InventoryUnit.
        /// </summary>
        internal static bool Equals(IPick m, Inventory n, Compare comparison)
        {
            if ((comparison & Compare.IgnoreLocation) == 0)
            {
                if (m.Warehouse != n.WarehouseCode) return false;
                if (m.Location != n.LocationCode) return false;
            }
            if ((comparison & Compare.IgnoreUnit) == 0 && m.ItemUnit != n.InventoryUnit) return false;
            if (m.ItemCode != n.ItemCode) return false;
            if (m.ItemColour != n.ItemColour) return false;
            if (m.ItemGrade != n.ItemGrade) return false;
            if (m.ItemSize != n.ItemSize) return false;
            if (m.RevisionNo != n.RevisionNo) return false;
            if ((comparison & Compare.IgnoreBatch) == 0 && m.BatchNo != n.BatchNo) return false;
            if ((comparison & Compare.IgnoreExpiry) == 0)
            {
                DateTime? x = m.ExpiryDate;
                DateTime? y = n.ExpiryDate;
                if (x.HasValue != y.HasValue || x.HasValue && x.Value != y.Value) return false;
            }
            if (m.SerialNo != n.SerialNo) return false;
            return true;
        }

        /// <summary>
        /// The pick's Qty becomes InventoryQty; Inventory fields not set here keep their defaults.
        /// </summary>
        internal static Inventory ToInventory(IPick p)
        {
            return new Inventory()
            {
                ItemCode = p.ItemCode,
                ItemColour = p.ItemColour,
                ItemGrade = p.ItemGrade,
                ItemSize = p.ItemSize,
                BatchNo = p.BatchNo,
                ExpiryDate = p.ExpiryDate,
                WarehouseCode = p.Warehouse,
                LocationCode = p.Location,
                SerialNo = p.SerialNo,
                RevisionNo = p.RevisionNo,
                InventoryUnit = p.ItemUnit,
                InventoryQty = p.Qty
            };
        }
    }
}
