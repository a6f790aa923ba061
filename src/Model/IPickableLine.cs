/*
 * Describes a pickable order line: its owning order, code, type, unit, required and picked
 * quantities, and recorded picks, with operations to create, validate and add picks, complete the
 * line or reset it. The list methods supply choices of attribute values, inventory and pick
 * locations.
 */
using System.Collections.Generic;

namespace DrateVex.Model
{
    /// <summary>
    /// Members carry explicit values 0 to 3, so a stored numeric value always maps to the same
    /// name.
    /// </summary>
    public enum LineType { Item=0, Descriptor=1, Labour=2, TaskBillCode=3 } ;

    public interface IPickableLine
    {
        IPickableOrder GetLineOrder();
        void SetLineOrder(IPickableOrder order);

        string GetLineCode();
        LineType GetLineType();
        string GetLineUnit();
        string GetLineDescription();
        double GetQtyRequired();
        double GetQtyPicked();
        IEnumerable<IPick> GetPicks();
        ItemMaster GetItemMaster();
        
        IPick CreatePickByBarcode(string barcode);
        IPick CreatePick();
        
        void IsValidPick(IPick pick);
        void AddPick(IPick pick);

        bool IsCompleted();
        void Complete();
        void ResetPickings();

        string GetSummaryMsg();
        
        IEnumerable<string> GetExpiryDates();
        IEnumerable<string> GetColours();
        IEnumerable<string> GetSizes();
        IEnumerable<string> GetGrades();
        IEnumerable<string> GetRevisions();
        IEnumerable<string> GetBatches();
        IEnumerable<string> GetUnits();
        IEnumerable<Inventory> GetInventory();
        IEnumerable<LocationMaster> GetPickLocations();
        
    }
}
