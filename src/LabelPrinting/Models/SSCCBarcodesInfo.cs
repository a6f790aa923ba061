
/*
 * Carries the text and encoded values for an SSCC shipping label and its carton content barcode as
 * plain settable strings; the attribute descriptions are what a generated query template shows for
 * each field.
 */
namespace DrateVex.LabelPrinting.Models
{
    public class SSCCBarcodesInfo
    {        
        [CustomQueryParamAttribute("Shipping container info consist of the company code and unique shipping number", ParamType.In)]
        public string SSCC
        {
            get;
            set;
        }

        /// <summary>
        /// The BarcodeText properties hold the human-readable form and the BarcodeValue properties
        /// the encoded content; each is set on its own, and nothing here keeps a pair consistent.
        /// </summary>
        [CustomQueryParamAttribute("GS1 Barcode Text (human readable) encoded SSCC label", ParamType.In)]
        public string SSCC_BarcodeText
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("GS1 Barcode value encoded SSCC label", ParamType.In)]
        public string SSCC_BarcodeValue
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("GS1 Carton Content Barcode Text Contains the product code as well as expiry etc", ParamType.In)]
        public string Carton_BarcodeText
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("GS1 Carton Content Barcode encoded value", ParamType.In)]
        public string Carton_BarcodeValue
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("GS1 Carton Content Product with check digit", ParamType.In)]
        public string Carton_ProductText
        {
            get;
            set;
        }

       
    }
}
