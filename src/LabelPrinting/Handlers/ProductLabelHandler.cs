/*
 * Prints, or checks printability of, product-related labels. One method pairs each of three label
 * types with a data builder that turns the parameters' Order text into label models. Plain product
 * labels read Order as a semicolon list of item codes. Inventory and pallet labels decode Order
 * into one inventory record and then replace Order with that record's item code.
 */
namespace DrateVex.LabelPrinting.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DrateVex.Interface;
    using DrateVex.Interface.LabelPrinting;
    using DrateVex.Interface.Model;
    using DrateVex.Interfaces.Plugin;
    using DrateVex.Common.Interfaces.LabelPrinting;
    using DrateVex.LabelPrinting.Models;

    public class ProductLabelHandler : BaseLabelHandler, ILabelPrintingHandler
    {
        public ProductLabelHandler(IPlugin plugin, IDeviceInfo device) : base(plugin, device) { }

        /// <summary>
        /// The builder delegate is passed into the base PrintLabels, which decides when to run it.
        /// </summary>
        public Other.IPrintLabelResult PrintLabel(PrintLabelTypes printEvent, PrintLabelParameters parameters)
        {
            switch (printEvent)
            {
                case PrintLabelTypes.InventoryLabelNO:
                    return this.PrintLabels<ProductItem>(printEvent, parameters, GetProductData);
                case PrintLabelTypes.InventoryLabelWO:
                     return this.PrintLabels<InventoryItem>(printEvent, parameters, GetInventoryData);
                case PrintLabelTypes.PalletPickLabel:
                    return this.PrintLabels<SSCCLabel>(printEvent, parameters, GetPalletData);
                default:
                    // The message shows the parameters' Event text, not the printEvent value that
                    // was switched on.
                    throw new Exception("ERROR: Unrecognized specific product label type: "+parameters.Event);
            }
        }

        /// <summary>
        /// Uses the same type-to-builder pairing as PrintLabel, so a change to one switch usually
        /// needs the same change in the other.
        /// </summary>
        public CanPrintResult CanPrint(PrintLabelTypes printEvent, PrintLabelParameters parameters)
        {
            switch (printEvent)
            {
                case PrintLabelTypes.InventoryLabelNO:
                    return this.CanPrintLabels<ProductItem>(printEvent, parameters, GetProductData);
                case PrintLabelTypes.InventoryLabelWO:
                     return this.CanPrintLabels<InventoryItem>(printEvent, parameters, GetInventoryData);
                case PrintLabelTypes.PalletPickLabel:
                    return this.CanPrintLabels<SSCCLabel>(printEvent, parameters, GetPalletData);
                default:
                    throw new Exception("ERROR: Unrecognized specific product label type: "+parameters.Event);
            }
        }

        private IEnumerable<ProductItem> GetProductData(PrintLabelParameters parameters)
        {
            // Each non-empty segment becomes a product item holding only an item code. For
            // example, "P1;P2" gives two items.
            return parameters.Order.Split(new[]{';'},  StringSplitOptions.RemoveEmptyEntries).Select(t => new ProductItem(){ItemCode = t});
        } 

        private IEnumerable<InventoryItem> GetInventoryData(PrintLabelParameters parameters)
        {
            IInventory item = CustomEncoders.Decode(parameters.Order);
            
            // Replaces the encoded Order with the plain item code on the shared parameters object.
            // After this runs the encoded form is gone, and a second call would try to decode an
            // item code.
            parameters.Order = item.ItemCode;
            
            // Always yields exactly one item, with its location copied from the decoded record.
            return new[] {new InventoryItem(item) {Location = item.Location}};
        }

        private IEnumerable<SSCCLabel> GetPalletData(PrintLabelParameters parameters)
        {
            IInventory item = CustomEncoders.Decode(parameters.Order);

            // Has the same Order replacement side effect as GetInventoryData.
            parameters.Order = item.ItemCode;

            return new[]
            {
                new SSCCLabel()
                {
                    Batch = item.BatchNo,
                    Expiry = item.ExpiryDate,
                    ProductCode = item.ItemCode,
                    Order = item.ItemCode,
                    Unit = item.Unit,
                    Serial = item.SerialNo,
                    Qty = Convert.ToDecimal(item.BaseQty)
                }
            };
        }
    }
}
