/*
 * Records one packing entry against an order line: line and pick ids, order and delivery, line
 * code, carton, packed quantity and who entered it, with no key of its own.
 */
using OpenNETCF.ORM;


namespace DrateVex.Model
{
    [Entity(KeyScheme.None)]
    public class ScanPackLinePacks
    {
        /// <summary>
        /// Plain doubles, matching the types of LineSysId and PickSysId on ScanPackPickLines.
        /// </summary>
        [Field(AllowsNulls = true)]
        public double LineSysId { get; set; }

        [Field(AllowsNulls = true)]
        public double PickSysId { get; set; }

        [Field(Length = 15, AllowsNulls = true)]
        public string OrderNumber { get; set; }

        [Field(AllowsNulls = true)]
        public int? DeliveryNo { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string LineCode { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string Carton { get; set; }

        /// <summary>
        /// Qty is the only required column; every other field here may be null.
        /// </summary>
        [Field(AllowsNulls = false)]
        public double Qty { get; set; }

        [Field(Length = 25, AllowsNulls = true)]
        public string Employee { get; set; }

        [Field(Length = 25, AllowsNulls = true)]
        public string BCR { get; set; }

        [Field(Length = 10, AllowsNulls = true)]
        public string EntryType { get; set; }

        [Field(Length = 40, AllowsNulls = true)]
        public string PickId { get; set; }
    }
}
