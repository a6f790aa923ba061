using System.Collections.Generic;
using System.Linq;
using DrateVex.Utility;

namespace DrateVex.Interface.LabelPrinting
{
    /// <summary>
    /// The label events a scanner can ask to print; the scanner sends the name.
    /// </summary>
    public enum PrintLabelTypes
    {
        /// <summary>
        /// Members are matched by name, so renaming one changes the text a scanner must send.
        /// </summary>
        InventoryLabelNO,
        InventoryLabelWO,
        PalletPickLabel,
        LocationLabel,
        ReceiveLabel,
        ReceiveCartonLabel,
        ReceivePalletLabel,
        ImportcostLabelLPN,
        ImportcostLabelSPN,
        DispatchLabelNO,
        DispatchInnerLabel,
        DispatchOuterLabel,
        DispatchPalletLabel,
        DispatchCartonLabel,
        DispatchShippingLabel,
        ConsolidationLabel,
        ReceivingBeforeReceiving,
        ReceivingAfterReceiving,
        ReceivingSsccLabel,
        ImportCostingBeforeReceiving,
        ImportCostingAfterReceiving,
        PickAndPackBeforePick,
        PickAndPackAfterPick,
        PickAndPackSsccLabel,
        PickAndStoreBeforePick,
        PickAndStoreAfterPick,
        ConsolidationBeforeConsolidation,
        DispatchPackageLabel,
        GenericLabel,
        SalesCartonLabel
    }

    /// <summary>
    /// The values of a print request, kept as the KEY=VALUE; pairs that the scanner sends and the
    /// print server receives. The properties read and write the pairs.
    /// </summary>
    public class PrintLabelParameters
    {
        public PrintLabelParameters()
        {
            KeyValues = new Dictionary<string, string>();
        }

        public PrintLabelParameters(string stringValues)
        {
            // A null string is parsed as empty, and pairs with an empty key are dropped. A key
            // that appears twice makes ToDictionary throw ArgumentException.
            KeyValues = StringSplitter.ParseSemicolonValues(stringValues ?? "")
                .Where(kv => kv.Key != "").ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public Dictionary<string, string> KeyValues { get; private set; }

        string Get(string key)
        {
            string value;
            // A missing key reads as null rather than throwing, so an unset property is null.
            return KeyValues.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Assigning null keeps the key in KeyValues with a null value; it does not remove the key.
        /// </summary>
        public string Event { get { return Get("Event"); } set { KeyValues["Event"] = value; } }
        public string Order { get { return Get("Order"); } set { KeyValues["Order"] = value; } }
        public string Extra { get { return Get("Extra"); } set { KeyValues["Extra"] = value; } }
        public string User { get { return Get("User"); } set { KeyValues["User"] = value; } }
        public string Group { get { return Get("Group"); } set { KeyValues["Group"] = value; } }
        public string Device { get { return Get("Device"); } set { KeyValues["Device"] = value; } }
        public string Copies { get { return Get("Copies"); } set { KeyValues["Copies"] = value; } }
        public string TemplateId { get { return Get("TemplateId"); } set { KeyValues["TemplateId"] = value; } }
        public string JobID { get { return Get("JobID"); } set { KeyValues["JobID"] = value; } }

        public PrintLabelParameters Copy()
        {
            // The copy gets its own dictionary, so later changes to either set of pairs do not
            // reach the other.
            var p = new PrintLabelParameters();
            foreach (var kv in KeyValues)
                p.KeyValues[kv.Key] = kv.Value;
            return p;
        }
    }
}
