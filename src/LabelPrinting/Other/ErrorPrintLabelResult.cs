/*
 * Wraps a failure as a result string: "ERR:" followed by the exception message.
 */
using System;

namespace DrateVex.LabelPrinting.Other
{
    public class ErrorPrintLabelResult : IPrintLabelResult
    {
        public string Result { get; private set; }

        public ErrorPrintLabelResult(Exception e)
        {
            this.Result = "ERR:" + e.Message;
        }
    }
}
