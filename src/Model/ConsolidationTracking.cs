/*
 * Defines two stored tables for consolidation. One holds a quantity and last-update time per line
 * id of at most 20 characters. The other holds bin text per order id.
 */
namespace DrateVex.Model
{
    using System;

    using OpenNETCF.ORM;
    
    [Entity(KeyScheme.None)]
    public class ConsolidationTracking
    {
        [Field(Length = 20, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string LineId { get; set; }

        [Field(AllowsNulls = false)]
        public double Qty { get; set; }

        [Field]
        public DateTime LastUpdated { get; set; }
    }
    
    [Entity(KeyScheme.None)]
    public class ConsolidationOrderBinsTracking
    {
        /// <summary>
        /// This order id allows up to 60 characters, wider than the 20-character line id above.
        /// </summary>
        [Field(Length = 60, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string OrderId { get; set; }

        [Field(Length = 255)]
        public string Bins { get; set; }
    }
}
