/*
 * Maps a shipping carton row and recognises carton barcodes. A barcode is a carton when it is "00"
 * followed by exactly 18 digits, and Parse reads an 8-digit carton number from a fixed position
 * inside it, throwing on anything else.
 */
using System;
using System.Text.RegularExpressions;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    #region Sql Table Mapping
    [Entity(KeyScheme = KeyScheme.None)]
    public class Carton
    {
        [Field(AllowsNulls = false)]
        public int ID { get; set; }

        [Field(Length = 20, AllowsNulls = false)]
        public string OrderNo { get; set; }

        [Field(AllowsNulls = false)]
        public int DeliveryNo { get; set; }

        [Field(Length = 30, AllowsNulls = false)]
        public string SSCC { get; set; }

        [Field(Length = 30, AllowsNulls = false)]
        public string Barcode { get; set; }

        #region Static methods

        internal static int Parse(string barcode)
        {
            if (!IsCartonBarcode(barcode))
                throw new Exception("Invalid carton number!");

            // Takes characters 11 to 18 of the 20-character code and skips the final one. Example:
            // "00" + "123456789" + "87654321" + "0" gives 87654321. Leading zeros drop, so
            // "00000042" yields 42.
            var s = barcode.Substring(11, 8);
            return Int32.Parse(s);
        }

        internal static bool IsCartonBarcode(string barcode)
        {
            // Both anchors make the whole string match, so a 21-character code fails. A null
            // barcode throws ArgumentNullException from Regex.IsMatch.
            return Regex.IsMatch(barcode, @"^00([0-9]{18})$");
        }

        #endregion
    }
    #endregion
}
