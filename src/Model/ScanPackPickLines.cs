/*
 * Scan-pack pick rows: BasePick plus delivery, pick and line ids and a carton, with an identity
 * key.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    [Entity(KeyScheme.Identity)]
    public class ScanPackPickLines : BasePick
    {
        [Field(AllowsNulls = false)]
        public int DeliveryNo { get; set; }

        [Field(AllowsNulls = false)]
        public double PickSysId { get; set; }

        [Field(AllowsNulls = false)]
        public double LineSysId { get; set; }

        /// <summary>
        /// Limited to 20 characters, against 50 for Carton in ScanPackLinePacks.
        /// </summary>
        [Field(Length = 20, AllowsNulls = true)]
        public string Carton { get; set; }
    }
}
