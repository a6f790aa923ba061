/*
 * The result string is "OK:" plus the optional message, so the default gives just "OK:".
 */
namespace DrateVex.LabelPrinting.Other
{
    public class SuccessPrintLabelResult : IPrintLabelResult
    {
        public string Result { get; private set; }

        public SuccessPrintLabelResult(string msg="")
        {
            this.Result = "OK:" + msg;
        }
    }
}
