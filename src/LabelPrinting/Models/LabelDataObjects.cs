/*
 * Data classes whose public properties become input rows for label data queries. The base handler
 * reads them by reflection into dictionaries keyed by property name, and the CustomQueryParam
 * attribute on each property describes it as an input parameter.
 */
namespace DrateVex.LabelPrinting.Models
{
    using DrateVex.LabelPrinting;

    using DrateVex.Model;

    using OpenNETCF.ORM;

    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Web;

    #region Data Objects

    /// <summary>
    /// Read-only view over a LocationMaster; each property reads the wrapped item when accessed,
    /// and the nullable sequence and size values become 0 when unset.
    /// </summary>
    public class LocationDetails
    {
        LocationMaster location;

        public LocationDetails(LocationMaster item)
        {
            location = item;
        }

        [CustomQueryParam("Location id e.g Warehouse:Bin", ParamType.In)]
        public string Location => location.Location;

        /// <summary>
        /// Warehouse and Bin are derived from the location through GetSite and GetBin rather than
        /// read from separate fields.
        /// </summary>
        [CustomQueryParam("Warehouse part of the location", ParamType.In)]
        public string Warehouse => location.GetSite();

        [CustomQueryParam("Bin part of the location", ParamType.In)]
        public string Bin => location.GetBin();

        [CustomQueryParam("Location barcode defined in the DrateVex -> Location portal", ParamType.In)]
        public string Barcode => location.Barcode;

        [CustomQueryParam("Custom flags defined in the DrateVex -> Location portal", ParamType.In)]
        public int Flags => location.Flags;

        [CustomQueryParam("Location Sequence number defined in the DrateVex -> Location portal", ParamType.In)]
        public int Sequence => location.Sequence.GetValueOrDefault();

        [CustomQueryParam("Physical location value defined in the DrateVex -> Location portal", ParamType.In)]
        public string PhysicalLocation => location.PhysicalLocation;

        [CustomQueryParam("Width value defined in the DrateVex -> Location portal", ParamType.In)]
        public double Width => location.Width.GetValueOrDefault();

        [CustomQueryParam("Height value defined in the DrateVex -> Location portal", ParamType.In)]
        public double Height => location.Height.GetValueOrDefault();

        [CustomQueryParam("Depth value defined in the DrateVex -> Location portal", ParamType.In)]
        public double Depth => location.Depth.GetValueOrDefault();
    }

    public class ProductItem
    {
        [CustomQueryParam("Item Code", ParamType.In)]
        public string ItemCode { get; set; }
    }

    /// <summary>
    /// Row for SSCC labels; the consolidation handler sets only Order, so every other value stays
    /// null or unset in the rows it builds.
    /// </summary>
    public class SSCCLabel
    {
        [CustomQueryParam("Contains GS1 company code used for SSCC Label Generation", ParamType.In)]
        public string CompanySSCCPrefix { get; set; }

        [CustomQueryParam("Order Number", ParamType.In)]
        public string Order { get; set; }

        [CustomQueryParam("HeaderID stored in ZDrateVexPalletLabels (If not set defaults to the Order field)", ParamType.In)]
        public string HeaderId { get; set; }

        [CustomQueryParam("Product code", ParamType.In)]
        public string ProductCode { get; set; }

        [CustomQueryParam("Product barcode", ParamType.In)]
        public string ProductBarcode { get; set; }

        [CustomQueryParam("Product description", ParamType.In)]
        public string ProductDescription { get; set; }

        [CustomQueryParam("Product Batch/Lot Number", ParamType.In)]
        public string Batch { get; set; }

        [CustomQueryParam("Product Expiry or Best Before date", ParamType.In)]
        public DateTime? Expiry { get; set; }

        [CustomQueryParam("Product Serial Number", ParamType.In)]
        public string Serial { get; set; }

        [CustomQueryParam("Unit of measure", ParamType.In)]
        public string Unit { get; set; }

        [CustomQueryParam("Qty", ParamType.In)]
        public decimal? Qty { get; set; }

        /// <summary>
        /// Carries no CustomQueryParam attribute, yet as a public property it still becomes a key
        /// and a column in the reflected rows.
        /// </summary>
        public string PrintJobId { get; set; }
    }
    #endregion
}
