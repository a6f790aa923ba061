/*
 * Maps a row tying an order number and delivery number to an employee, a BCR value, a request time
 * and a category; every column is nullable and none is marked as key.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class OstDef_BCR_Interlock_Orders
	{
		[Field(AllowsNulls = true)]
		public double? HeaderSysUniqueId { get; set; }
		[Field(Length = 16, AllowsNulls = true)]
		public string OrderNo { get; set; }
		[Field(AllowsNulls = true)]
		public int? DeliveryNo { get; set; }
		[Field(Length = 25, AllowsNulls = true)]
		public string Employee { get; set; }
		[Field(Length = 25, AllowsNulls = true)]
		public string BCR { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? Requested { get; set; }
		[Field(Length = 25, AllowsNulls = true)]
		public string Category { get; set; }
	}
}
