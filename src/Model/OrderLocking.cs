/*
 * Records which user holds an order and when the record was last updated, keyed by order id.
 */
namespace DrateVex.Model
{
    using System;
    using OpenNETCF.ORM;

    [Entity(KeyScheme.None)]
    public class OrderLocking
    {
        [Field(Length = 100, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey=true)]
        public string Orderid { get; set; }

        [Field(Length = 50)]
        public string OrderUser { get; set; }

        [Field]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Uses local time; with LastUpdated at 10:00 and hours 2, the result is true only after
        /// 12:00.
        /// </summary>
        public bool HasExpired(int hours)
        {
            return this.LastUpdated.AddHours(hours) < DateTime.Now;
        } 
    }
}
