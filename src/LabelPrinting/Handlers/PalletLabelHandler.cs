/*
 * Fills the SSCC and carton barcode columns of label rows, using GS1Generator. The DataSet
 * overload adds the SSCCBarcodesInfo columns and then processes each row.
 */
using DrateVex.Common;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interface.LabelPrinting;
using DrateVex.Interfaces.Plugin;
using DrateVex.LabelPrinting.Handlers;
using DrateVex.LabelPrinting.Models;
using DrateVex.Services;
using log4net;
using System.Data;

namespace DrateVex.LabelPrinting.Handlers
{
    public class PalletLabelHandler
    {
        /// <summary>
        /// Reads the row both as SSCCLabel and as standard output fields. The SSCC comes from the
        /// row's company prefix, or the program setting when that is null, together with
        /// UniqueLabelId (0 when null). The carton barcode uses the parsed product number, with
        /// quantity defaulting to 1. All results are written back into the same row.
        /// </summary>
        public static void ApplySSCC(DataRow row)
        {
            var sscc = DataSetUtilities.Read<SSCCLabel>(row);
            var outputFields = DataSetUtilities.Read<StandardDataQueryOutputFields>(row);
            var labels = new SSCCBarcodesInfo();
            var barcode = Common.Util.ParseNumber(sscc.ProductBarcode, Common.Util.ParseNumber(sscc.ProductCode, 0));
            
            sscc.CompanySSCCPrefix = sscc.CompanySSCCPrefix ?? ProgramSettings.Instance.SSCC_CompanyPrefix;
            var shippingLabel = GS1Generator.EncodeShippingLabel(sscc.CompanySSCCPrefix, outputFields.UniqueLabelId ?? 0);
            labels.SSCC = shippingLabel.Value;
            labels.SSCC_BarcodeText = shippingLabel.BarcodeText;
            labels.SSCC_BarcodeValue = shippingLabel.BarcodeEncoded;
            var productLabel = GS1Generator.EncodeProductLabel(barcode, sscc.Qty ?? 1, sscc.Batch, sscc.Serial, sscc.Expiry);
            labels.Carton_ProductText = productLabel.BarcodeProduct;
            labels.Carton_BarcodeText = productLabel.BarcodeText;
            labels.Carton_BarcodeValue = productLabel.BarcodeEncoded;
            DataSetUtilities.Write<SSCCBarcodesInfo>(row, labels);
        }

        /// <summary>
        /// Columns are added before any row is written, so every row can take the barcode fields;
        /// only the first table is processed.
        /// </summary>
        public static void ApplySSCC(DataSet ds)
        {
            DataSetUtilities.EnsureColumnsExists<SSCCBarcodesInfo>(ds.Tables[0]);
            foreach (var r in ds.Tables[0].Rows)
            {
                ApplySSCC((DataRow)r);
            }
        }
    }
}
