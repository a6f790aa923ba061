/*
 * Marks a parameter as input, output, or both.
 */
namespace DrateVex.LabelPrinting.Models
{
    public enum ParamType
    {
        In,
        Out,
        InOut
    }
}
