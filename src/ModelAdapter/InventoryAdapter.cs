/*
 * Reads inventory rows with a positive quantity, either for one warehouse location or for one item
 * across the visible warehouses. Each row also carries its location's sequence from the location
 * master.
 */
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.DbAdapter;
using DrateVex.Utility;

namespace DrateVex.ModelAdapter
{
    class InventoryAdapter:BaseAdapter
    {
        internal InventoryAdapter(IDbAdapter a) : base(a)
        {
        }

        internal Inventory[] GetInventoryByLocation(LocationMaster lm)
        {
            // The left join keeps stock whose location has no master row; its LOCATIONSEQUENCE
            // then falls back to int.MaxValue, 2147483647.
            return Adapter.PopulateData<Inventory>(@"
                select Inventory.* , COALESCE(lm.LOCATIONSEQUENCE,2147483647) as LOCATIONSEQUENCE  from Inventory left join LocationMaster lm on lm.WAREHOUSECODE = Inventory.WAREHOUSECODE and lm.LOCATIONCODE = Inventory.LOCATIONCODE 
                where Inventory.inventoryqty > 0 and
                Inventory.warehousecode = @w and
                Inventory.locationcode= @l
                ", CreateParameter("@w", lm.WarehouseCode), CreateParameter("@l", lm.LocationCode));
        }

        internal Inventory[] GetInventoryByItemId(string itemid)
        {
            string sqlString = @"
                select Inventory.* , COALESCE(lm.LOCATIONSEQUENCE,2147483647) as LOCATIONSEQUENCE  from Inventory left join LocationMaster lm on lm.WAREHOUSECODE = Inventory.WAREHOUSECODE and lm.LOCATIONCODE = Inventory.LOCATIONCODE 
                where Inventory.inventoryqty > 0 and
                Inventory.Itemcode = @i 
                ";
            // add warehouse filter
            sqlString += DbUtil.CreateMultiSelectionOptionalFilter("Inventory.warehousecode", ProgramSettings.SplitValues(ProgramSettings.Instance.WarehouseVisibility));
            
            // The warehouse filter comes from the WarehouseVisibility setting and is appended
            // after the item condition, so only the item code is passed as a parameter.
            return Adapter.PopulateData<Inventory>(sqlString, CreateParameter("@i", itemid));
        }

        

    }
}
