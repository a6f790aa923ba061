/*
 * Holds picked quantities for an order line by delivery, with the pick unit and the item
 * attributes that tell stock apart: serial, expiry, batch, revision, grade, colour and size.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    /// <summary>
    /// KeyScheme.None and no primary key field, so the ORM assigns no key and rows differ only by
    /// their values.
    /// </summary>
    [Entity(KeyScheme.None)]
    public class ScanPackLinePickings
    {

        [Field(Length = 15, AllowsNulls = true)]
        public string OrderNumber { get; set; }

        [Field(AllowsNulls = true)]
        public int? DeliveryNo { get; set; }

        /// <summary>
        /// CodeType is the only column here that must not be null.
        /// </summary>
        [Field(Length = 20, AllowsNulls = false)]
        public string CodeType { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string LineCode { get; set; }

        [Field(Length = 15, AllowsNulls = true)]
        public string PickUnit { get; set; }

        [Field(AllowsNulls = true)]
        public double PickedQty { get; set; }

        [Field(Length = 30, AllowsNulls = true)]
        public string SerialNo { get; set; }

        [Field(AllowsNulls = true)]
        public DateTime? ExpiryDate { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string BatchNo { get; set; }

        [Field(Length = 10, AllowsNulls = true)]
        public string RevisionNo { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemGrade { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemColour { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemSize { get; set; }

        /// <summary>
        /// Plain doubles with the same names as the id fields on JobLines.
        /// </summary>
        [Field(AllowsNulls = true)]
        public double HeaderSysUniqueId { get; set; }

        [Field(AllowsNulls = true)]
        public double SysUniqueId { get; set; }

    }
}
