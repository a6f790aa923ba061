/*
 * Control values a can-print query may return, kept as strings so they line up with query result
 * columns, then turned into a CanPrintResult by AssignTo. The constructor defaults serve twice:
 * GenerateDefaultCanDoQuery reads them by reflection and writes them as quoted literals into the
 * template's select list.
 */
using DrateVex.Common;
using DrateVex.Common.Interfaces.LabelPrinting;

namespace DrateVex.LabelPrinting.Models
{
    public class StandardCanPrintOutputFields
    {
        /// <summary>
        /// Every property needs a non-null default here, because GenerateDefaultCanDoQuery calls
        /// ToString on each value of a new instance.
        /// </summary>
        public StandardCanPrintOutputFields()
        {
            this.CAN_PRINT = "1";
            this.SHOW_PRINT_WINDOW = "1";
            this.MAX_COPIES = "100";
            this.CUSTOM_PROMPT = "";
            CONFIRM_LABELS = "0";
        }

        [CustomQueryParamAttribute("Return 1 if a label can be printed. (Default 1)", ParamType.InOut)]
        public string CAN_PRINT
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("Return maximum number of copies the operator can set. (Default 100)", ParamType.InOut)]
        public string MAX_COPIES
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("Set to 1 to show operator a print label window. Required if multiple copies can be set and a custom message specified. (Default 1)", ParamType.InOut)]
        public string SHOW_PRINT_WINDOW
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("Return a custom message to be shown on the scanner.", ParamType.InOut)]
        public string CUSTOM_PROMPT
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("Set to 1 to prompt operator if labels have been printed successfully.", ParamType.InOut)]
        public string CONFIRM_LABELS
        {
            get;
            set;
        }


        public CanPrintResult AssignTo(CanPrintResult r)
        {

            // The flags compare against the exact string "1", so "true", " 1" or null all give
            // false.
            r.CanPrint = this.CAN_PRINT == "1";
            r.CustomMessage = this.CUSTOM_PROMPT;
            r.MaxCopies = (int)Util.ParseNumber(this.MAX_COPIES, 1);
            r.ConfirmLabels = this.CONFIRM_LABELS == "1";
            r.ShowWindow = this.SHOW_PRINT_WINDOW == "1";
            return r;
        }
    }
}
