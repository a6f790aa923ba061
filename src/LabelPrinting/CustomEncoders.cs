using System;
using System.Collections.Generic;
using System.Linq;

using DrateVex.Interface.Model;

namespace DrateVex.LabelPrinting
{
    /// <summary>
    /// Contains encoders and decoders for the DrateVex Server application
    /// </summary>
    public static class CustomEncoders
    {
        /// <summary>
        /// When a multiple parameters are encoded via this class, it wil be separated by this string
        /// </summary>
        public const string SEPARATOR = "!~!";

        /// <summary>
        /// Special separator that is not editable with the scanner
        /// </summary>
        public const char SPECIAL_SEPARATOR = (char)30; //Record separator

        /// <summary>
        /// Encode IInventory object into a string
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string Encode(this DrateVex.Interface.Model.IInventory d)
        {
            // ItemCode is always first and unprefixed; Decode reads position 0 as the item code.
            var components = new List<string>() { 
                d.ItemCode
            };
            if (!string.IsNullOrEmpty(d.BatchNo))
            {
                components.Add("B" + d.BatchNo);
            }
            if (!string.IsNullOrEmpty(d.Colour))
            {
                components.Add("C" + d.Colour);
            }
            if (d.ExpiryDate.HasValue)
            {
                // The expiry date is written as an OLE Automation date using the current culture,
                // so Decode must parse it under the same culture.
                components.Add("E" + d.ExpiryDate.Value.ToOADate().ToString());
            }
            if (!string.IsNullOrEmpty(d.Grade))
            {
                components.Add("G" + d.Grade);
            }
            if (!string.IsNullOrEmpty(d.SerialNo))
            {
                components.Add("S" + d.SerialNo);
            }
            if (!string.IsNullOrEmpty(d.Size))
            {
                components.Add("Z" + d.Size);
            }
            // A zero quantity is omitted, and decodes back as 0.
            if (d.BaseQty != 0)
            {
                components.Add("Q" + d.BaseQty.ToString());
            }
            if (!string.IsNullOrEmpty(d.Location))
            {
                components.Add("L" + d.Location);
            }
            if (!string.IsNullOrEmpty(d.Unit))
            {
                components.Add("U" + d.Unit);
            }
            // Example: item "X1" with batch "7" and quantity 2 gives "X1!~!B7!~!Q2".
            return string.Join(SEPARATOR, components.ToArray());
        }

        /// <summary>
        /// Decode a string created by the Encode() method into the same object.
        /// </summary>
        /// <param name="encodedString"></param>
        /// <returns></returns>
        public static IInventory Decode(string encodedString)
        {
            var i = new InventoryImpl();
            // The multi-character separator is swapped for the record-separator char so a
            // single-char Split can be used; a value that itself contains "!~!" or that char
            // splits into extra parts.
            var parts = encodedString.Replace(SEPARATOR, SPECIAL_SEPARATOR.ToString()).Split(new char[] { SPECIAL_SEPARATOR });
            i.ItemCode = parts[0];
            for (var c = 1; c < parts.Count(); c++)
            {
                // Each part is matched by its first letter only, so a part with an unknown prefix
                // is ignored.
                if (parts[c].StartsWith("B")) i.BatchNo = parts[c].Substring(1);
                if (parts[c].StartsWith("C")) i.Colour = parts[c].Substring(1);
                // Throws FormatException if the text after E or Q is not a number in the current
                // culture.
                if (parts[c].StartsWith("E")) i.ExpiryDate = DateTime.FromOADate(double.Parse(parts[c].Substring(1)));
                if (parts[c].StartsWith("G")) i.Grade = parts[c].Substring(1);
                if (parts[c].StartsWith("S")) i.SerialNo = parts[c].Substring(1);
                if (parts[c].StartsWith("Z")) i.Size = parts[c].Substring(1);
                if (parts[c].StartsWith("Q")) i.BaseQty = double.Parse(parts[c].Substring(1));
                if (parts[c].StartsWith("L")) i.Location = parts[c].Substring(1);
                if (parts[c].StartsWith("U")) i.Unit = parts[c].Substring(1);
            }
            return i;
        }

        /// <summary>
        /// Implementation of IInventory used when decoding encoded string into the original IInventory object.
        /// </summary>
        class InventoryImpl : IInventory
        {
            /// <summary>
            /// RevisionNo, UnitRatio and Virtual are not encoded, so after decoding they keep their
            /// defaults.
            /// </summary>
            public string ItemCode { get; set; }
            public string SerialNo { get; set; }
            public string Colour { get; set; }
            public string Grade { get; set; }
            public string Size { get; set; }
            public string RevisionNo { get; set; }
            public string BatchNo { get; set; }
            public DateTime? ExpiryDate { get; set; }
            public string Location { get; set; }
            public double BaseQty { get; set; }
            public double? UnitRatio { get; set; }
            public string Unit { get; set; }
            public bool Virtual { get; set; }
        }
    }
}
