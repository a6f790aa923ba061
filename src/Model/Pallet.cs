/*
 * Recognises pallet barcodes by a configurable regular expression and pairs a pallet with a
 * location.
 */
using System.Text.RegularExpressions;
using DrateVex.Config;

namespace DrateVex.Model
{
    class Pallet
    {

        internal static bool IsPalletBarcode(string barcode)
        {
            // An unset or empty pattern turns the check off, so no barcode counts as a pallet.
            if (string.IsNullOrEmpty(ProgramSettings.Instance.PalletMatchPattern))
                return false;
            return Regex.IsMatch(barcode, ProgramSettings.Instance.PalletMatchPattern);
        }
    }

    public class PalletStore
    {
        public string Pallet { get; set; }
        public string Location { get; set; }
    }
}
