/*
 * For a given label type and parameters, a handler either prints a label or reports whether
 * printing is possible.
 */
using DrateVex.Common.Interfaces.LabelPrinting;
using DrateVex.Interface.LabelPrinting;
using DrateVex.LabelPrinting.Other;

namespace DrateVex.LabelPrinting.Handlers
{
    interface ILabelPrintingHandler
    {
        IPrintLabelResult PrintLabel(PrintLabelTypes type, PrintLabelParameters p);

        CanPrintResult CanPrint(PrintLabelTypes type, PrintLabelParameters p);
    }
}
