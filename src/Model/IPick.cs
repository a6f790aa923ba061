/*
 * Describes a single pick record: the order, line and item it fills, the quantity, item attributes
 * such as unit, batch and expiry, and where, when and by whom it was picked. Copy returns another
 * IPick, and a method pair reads and sets the scan-pick flag.
 */
using System;

namespace DrateVex.Model
{
    public interface IPick
    {
        int Id { get; set; }
        string OrderNumber { get; set; }
        string ItemCode { get; set; }
        double Qty { get; set; }
        int LineNumber { get; set; }
        string SerialNo { get; set; }
        string ItemUnit { get; set; }
        string ItemColour { get; set; }
        string ItemGrade { get; set; }
        string ItemSize { get; set; }
        string RevisionNo { get; set; }
        string BatchNo { get; set; }
        DateTime? ExpiryDate { get; set; }
        string Warehouse { get; set; }
        string Location { get; set; }
        string PickEntry { get; set; }
        DateTime PickDate { get; set; }
        string Employee { get; set; }
        string Bcr { get; set; }

        IPick Copy();

        bool IsScanPick();
        void SetScanPick(bool scanPick);
    }
}
