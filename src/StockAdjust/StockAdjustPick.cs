/*
 * A receival pick row that also keeps an original quantity.
 */
using OpenNETCF.ORM;

namespace DrateVex.StockAdjust
{
    public class StockAdjustPick : Model.ReceivalPickLines
    {
        [Field(AllowsNulls = true)]
        internal double OriginalQty { get; set; }
    }
}
