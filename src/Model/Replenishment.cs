/*
 * Tables for a replenishment order: a header keyed by order number, and lines giving an item's
 * level, alert level, stock on hand in total and by default, and two candidate locations each with
 * a quantity and a date.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    [Entity(KeyScheme.None)]
    public class ReplenishHeader
    {
        [Field(Length = 15, AllowsNulls = false, IsPrimaryKey = true)]
        public string OrderNumber { get; set; }
    }

    [Entity(KeyScheme.None)]
    public class ReplenishLine
    {
        [Field(Length = 50, AllowsNulls = true)]
        public string Item { get; set; }

        /// <summary>
        /// Level is a plain int although the column allows nulls, so the property itself cannot
        /// hold null.
        /// </summary>
        [Field(AllowsNulls = true)]
        public int Level { get; set; }
        
        [Field(AllowsNulls = true)]
        public double? AlertLevel { get; set; }

        [Field(AllowsNulls = true)]
        public double? SOH_Total { get; set; }

        [Field(AllowsNulls = true)]
        public double? SOH_Default { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string Loc1 { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public double? Loc1_Qty { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public DateTime? Loc1_Date { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string Loc2 { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public double? Loc2_Qty { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public DateTime? Loc2_Date { get; set; }

        [Field(Length = 5, AllowsNulls = true)]
        public string LabelRequired { get; set; }

        /// <summary>
        /// Has no Field attribute, so the ORM does not map it to a column and it holds a value only
        /// while the object is in memory.
        /// </summary>
        public int LocationSequence { get; set; }
    }
}
