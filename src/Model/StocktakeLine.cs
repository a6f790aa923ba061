/*
 * Maps one counted stock line within a stocktake: item, warehouse, location and unit, the system
 * quantity beside the counted quantity, and optional serial, batch, expiry, revision, grade,
 * colour and size attributes.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity( KeyScheme.None )]
	public class StocktakeLine
	{
		/// <summary>
		/// CountNo is required and matches StocktakeHeader's key; no field here is a key.
		/// </summary>
		[Field(AllowsNulls=false)]
		public int CountNo { get; set; }
		[Field( Length = 50, AllowsNulls = true )]
		public string ItemCode { get; set; }
		[Field( Length = 20, AllowsNulls = true )]
		public string WarehouseCode { get; set; }
		[Field( Length = 20, AllowsNulls = true )]
		public string LocationCode { get; set; }
		[Field( Length = 15, AllowsNulls = true )]
		public string CountUnit { get; set; }
		/// <summary>
		/// SystemQty and CountQty are both nullable, so either can be absent independently of the
		/// other.
		/// </summary>
		[Field(AllowsNulls = true)]
		public double? SystemQty { get; set; }
		[Field(AllowsNulls = true)]
		public double? CountQty { get; set; }
		[Field( Length = 30, AllowsNulls = true )]
		public string SerialNo { get; set; }
		[Field(AllowsNulls=true)]
		public DateTime? ExpiryDate { get; set; }
		[Field( Length = 20, AllowsNulls = true )]
		public string BatchNo { get; set; }
		[Field( Length = 10, AllowsNulls = true )]
		public string RevisionNo { get; set; }
		[Field( Length = 20, AllowsNulls = true )]
		public string ItemGrade { get; set; }
		[Field( Length = 20, AllowsNulls = true )]
		public string ItemColour { get; set; }
		[Field( Length = 20, AllowsNulls = true )]
		public string ItemSize { get; set; }
	}
}
