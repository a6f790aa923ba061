/*
 * Maps one put-away line: an item, its warehouse and location, a quantity in inventory units, and
 * optional tracking attributes such as serial, batch, expiry, revision, grade, colour and size.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class PutAwayLine
	{
		/// <summary>
		/// SysUniqueId is the only column declared non-null, and no field here is marked as primary
		/// key.
		/// </summary>
		[Field(AllowsNulls=false)]
		public double SysUniqueId { get; set; }
		[Field(Length=50, AllowsNulls=true)]
		public string ItemCode { get; set; }
		/// <summary>
		/// Unlike InventoryQty this is not a nullable type, so the property reads as 0 until
		/// assigned.
		/// </summary>
		[Field(AllowsNulls=true)]
		public double LineNumber { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string WarehouseCode { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string LocationCode { get; set; }
		[Field(Length=15, AllowsNulls=true)]
		public string InventoryUnit { get; set; }
		[Field(AllowsNulls=true)]
		public double? InventoryQty { get; set; }
		[Field(Length=30, AllowsNulls=true)]
		public string SerialNo { get; set; }
		[Field(AllowsNulls=true)]
		public DateTime? ExpiryDate { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string BatchNo { get; set; }
		[Field(Length=10, AllowsNulls=true)]
		public string RevisionNo { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string ItemGrade { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string ItemColour { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string ItemSize { get; set; }
	}
}
