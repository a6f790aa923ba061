/*
 * Flags naming application modules; each value is its own bit, so a set of modules combines with
 * bitwise OR.
 */
using System;

namespace DrateVex.Interface
{
    [FlagsAttribute]
    public enum Modules
    {
        None = 0x0,
        PickAndPack = 0x1,
        Stocktake = 0x4,
        Manufacturing = 0x8,
        LabelPrinting = 0x10,
        MaterialTransfer = 0x20,
        Consolidation = 0x40,
        ScanPack = 0x80,
        Replenish = 0x200,
        Repack = 0x400,
        StockAdjustment = 0x0800,
        ReceivePurchaseOrders = 0x2,
        ReceivePurchaseShipments = 0x100,
        PutAway = 0x1000,
        /// <summary>
        /// Printing shares LabelPrinting's value 0x10, so both names test the same bit.
        /// </summary>
        Printing = LabelPrinting,
        Printers = 0x2000
    }
}
