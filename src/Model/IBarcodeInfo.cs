/*
 * Exposes read-only item attributes carried by a barcode; ExpiryDate is nullable, so a barcode may
 * carry no date.
 */
using System;

namespace DrateVex.Model
{
    public interface IBarcodeInfo
    {
        string ItemUnit { get; }
        DateTime? ExpiryDate { get; }
        string BatchNo { get; }
        string RevisionNo { get; }
        string ItemGrade { get; }
        string ItemColour { get; }
        string ItemSize { get; }
    }
}
