/*
 * Builds GS1 barcode strings: an SSCC under AI 00 from a company prefix and a pallet id, and
 * carton strings under AIs 02, 15, 10, 21 and 37. Each result carries readable text with the AIs
 * in brackets and an encoded form, where "&B;" and "&C;" switch code sets and "&1;" descriptors
 * pass through. Every number gets the mod-10 check digit from CalculateCheckDigit.
 * EncodeProductLabel also runs its encoded string through Compress to choose code sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrateVex.LabelPrinting.Handlers
{
    public class GS1Generator
    {
        /// <summary>
        /// Value is set only for shipping labels, and BarcodeProduct only by EncodeProductLabel.
        /// </summary>
        public class GS1
        {
            public string Value { get; set; }
            public string BarcodeEncoded { get; set; }
            public string BarcodeText { get; set; }
            // barcode(AI 02) for use in Item lookup
            public string BarcodeProduct { get; set; }
        }

        /// <summary>
        /// Weights the digits 3, 1, 3 and so on, starting from the rightmost digit. For "12345" the
        /// sum is 5*3+4+3*3+2+1*3 = 33, and (1000-33)%10 = 7 gives '7'. Inputs of up to 17 digits
        /// keep the sum under 1000.
        /// </summary>
        private static char CalculateCheckDigit(string val)
        {
            int factor = 3;
            int sum = 0;
            for (var c = val.Length; c > 0; c--)
            {
                sum = sum + (val[c - 1] - '0') * factor;
                factor = 4 - factor; //switch between 3 and 1
            }
            var digit = Convert.ToUInt16((1000 - sum) % 10);
            return (char)(digit + '0');
        }

        /// <summary>
        /// An empty prefix, or one with any non-digit, is replaced by eleven zeros. The prefix and
        /// pallet digits together fill 17 positions. With prefix "9312345" and pallet 42, the body
        /// is "93123450000000042", and the check digit is appended to make 18 digits.
        /// </summary>
        public static GS1 EncodeShippingLabel(string companyPrefix, long palletid)
        {

            GS1 result = new GS1();
            if (string.IsNullOrEmpty(companyPrefix) || companyPrefix.Where((c) => { return !char.IsDigit(c); }).Any())
            {
                companyPrefix = "00000000000";
            }
            companyPrefix = companyPrefix.Trim();
            // Padding to 17 guarantees the slice below exists. A pallet id with more digits than
            // the room left loses its leading digits.
            var palletComponent = Math.Abs(palletid).ToString().PadLeft(17, '0');
            var remaining = 17 - companyPrefix.Length;
            // A prefix of 17 or more digits keeps its first 17 and leaves no room for the pallet
            // id.
            if (remaining <= 0)
            {
                companyPrefix = companyPrefix.Substring(0, 17);
                palletComponent = "";
            }
            else
            {
                palletComponent = palletComponent.Substring(palletComponent.Length - remaining, remaining);
            }
            char checkDigit = CalculateCheckDigit(companyPrefix + palletComponent);
            result.Value = String.Format("{0}{1}", companyPrefix + palletComponent, checkDigit);
            result.BarcodeText = String.Format("(00) {0} {1} {2}", companyPrefix, palletComponent, checkDigit);

            result.BarcodeEncoded = String.Format("&C;&1;00{0}{1}{2}", companyPrefix, palletComponent, checkDigit);
            return result;
        }
        /// <summary>
        /// Differs from EncodeProductLabel: the quantity follows AI 02 directly with up to two
        /// decimals, the batch is uppercased, and there is no BarcodeProduct and no compression.
        /// </summary>
        public static GS1 EncodeProductLabelOld(long barcode, decimal quantity, string batch = null, string serial = null, DateTime? expiry = null)
        {
            GS1 result = new GS1();
            // Pads to 13 digits before the check digit; 12345 becomes "0000000012345" followed by
            // its check digit.
            String gs1 = string.Format("{0:D13}", barcode);
            gs1 += CalculateCheckDigit(gs1).ToString();

            result.BarcodeText = String.Format("(02){0} (37){1}", gs1, quantity.ToString("0.##"));
            result.BarcodeEncoded = String.Format("&C;&1;02{0}37&B;{1}&1;", gs1, quantity.ToString("0.##"));

            // AI 15 is added only for dates after the year 2000, written as yyMMdd; a null or
            // earlier date leaves it out.
            if (expiry != null && expiry.Value.Year > 2000) { result.BarcodeText += String.Format(" (15){0}", expiry.Value.ToString("yyMMdd")); result.BarcodeEncoded += String.Format("&C;15{0:6}", expiry.Value.ToString("yyMMdd")); }
            if (!string.IsNullOrEmpty(batch)) { batch = batch.Trim(); result.BarcodeText += String.Format(" (10){0}", batch.ToUpper()); result.BarcodeEncoded += String.Format("&B;10{0}&1;", batch.ToUpper()); }
            // The text shows the whole trimmed serial, but the encoded form keeps at most its
            // first 20 characters.
            if (!string.IsNullOrEmpty(serial)) { serial = serial.Trim(); result.BarcodeText += String.Format(" (21){0}", serial); result.BarcodeEncoded += String.Format("&B;21{0}&1;", serial.Substring(0, Math.Min(serial.Length, 20))); }
            return result;
        }
        /// <summary>
        /// The quantity is floored and then made positive, so 12.7 gives "12" and -2.5 gives "3".
        /// It goes last, after expiry, batch and serial. The batch keeps its case in the text, but
        /// Compress uppercases the encoded form.
        /// </summary>
        public static GS1 EncodeProductLabel(long barcode, decimal quantity, string batch = null, string serial = null, DateTime? expiry = null)
        {
            GS1 result = new GS1();
            String gs1 = string.Format("{0:D13}", barcode);
            gs1 += CalculateCheckDigit(gs1).ToString();
            String qty = Math.Abs(Math.Floor(quantity)).ToString().Trim();
            result.BarcodeText = String.Format("(02){0}", gs1);
            result.BarcodeEncoded = String.Format("&C;&1;02{0}", gs1);
            result.BarcodeProduct = gs1;

            if (expiry != null && expiry.Value.Year > 2000) { result.BarcodeText += String.Format(" (15){0}", expiry.Value.ToString("yyMMdd")); result.BarcodeEncoded += String.Format("&C;15{0:6}", expiry.Value.ToString("yyMMdd")); }
            if (!string.IsNullOrEmpty(batch)) { batch = batch.Trim(); result.BarcodeText += String.Format(" (10){0}", batch); result.BarcodeEncoded += String.Format("&B;10{0}&1;", batch); }
            if (!string.IsNullOrEmpty(serial)) { serial = serial.Trim(); result.BarcodeText += String.Format(" (21){0}", serial); result.BarcodeEncoded += String.Format("&B;21{0}&1;", serial.Substring(0, Math.Min(serial.Length, 20))); }

            result.BarcodeText += String.Format(" (37){0}", qty);
            result.BarcodeEncoded += String.Format("&B;37{0}&1;", qty);

            result.BarcodeEncoded = Compress(result.BarcodeEncoded);
            return result;
        }
        /// <summary>
        /// Removes any existing set markers, uppercases, and starts in set C. It then walks the
        /// string: "&amp;1;" passes through, digit runs of four or more go out in set C, and any
        /// other character goes out alone in set B. "&amp;C;&amp;1;02123&amp;B;10X&amp;1;" becomes
        /// "&amp;C;&amp;1;021231&amp;B;0X".
        /// </summary>
        public static String Compress(string encoded)
        {
            //To optimise the encode size for PDF417 its possible to switch between Code Set B <> Code Set C where comatible.

            int LeadingDigits(string s)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    if (!Char.IsDigit(s[i]))
                    {
                        return i;
                    }
                }
                return s.Length;
            }

            var accumulatedString = new List<string>();
            char mode = ' ';
            void SwitchToB()
            {
                if (mode == 'B') return;
                mode = 'B';
                accumulatedString.Add("&B;");
            }
            void SwitchToC()
            {
                if (mode == 'C') return;
                mode = 'C';
                accumulatedString.Add("&C;");
            }
            encoded = encoded.ToUpper();
            encoded = encoded.Replace("&B;", "");
            encoded = encoded.Replace("&C;", "");
            encoded = encoded.Replace("&A;", "");
            SwitchToC(); //Default mode expected to be code C, but if this is changed and is B then that wil switch.
            var hold = encoded;
            while (hold.Length > 0)
            {
                if (hold.StartsWith("&1;"))
                {
                    //descriptor - pass thru
                    accumulatedString.Add(hold.Substring(0, 3));
                    hold = hold.Substring(3);
                }
                else
                {

                    int digitCount = LeadingDigits(hold);
                    if (digitCount >= 4) //4 digits is when a switch from B to C is beneficial, so use that as the start poiint
                    {
                        SwitchToC();
                        // An odd run is cut to even length; with five digits, four go out here and
                        // the last one is sent in set B on the next pass.
                        digitCount = digitCount - (digitCount % 2);
                        accumulatedString.Add(hold.Substring(0, digitCount));
                        hold = hold.Substring(digitCount);
                    }
                    else
                    {
                        SwitchToB();
                        accumulatedString.Add(hold.Substring(0, 1));
                        hold = hold.Substring(1);
                    }
                }
            }
            var combined = string.Join("", accumulatedString);
            // A trailing descriptor is dropped from the result.
            if (combined.EndsWith("&1;"))
            {
                combined = combined.Substring(0, combined.Length - 3);
            }
            return combined;


        }
    }
}
