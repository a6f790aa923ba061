/*
 * Exposes the outcome of printing as a single read-only string.
 */
namespace DrateVex.LabelPrinting.Other
{
    public interface IPrintLabelResult
    {
        string Result { get; }
    }
}
