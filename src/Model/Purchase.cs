using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	/// <summary>
	/// A purchase order (PURCHASEHEADER).
	/// </summary>
	[Entity( KeyScheme.None )]
	public class PurchaseHeader
	{
		/// <summary>
		/// Lines and allocations refer to the order through an OrderNumber of the same length, 15.
		/// </summary>
		[Field(Length = 15, AllowsNulls = false, IsPrimaryKey = true)]
		public string OrderNumber { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string OrderStatus { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string Supplier { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? OrderDate { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? RequiredDate { get; set; }
	}

	/// <summary>
	/// A purchase order line (PURCHASELINES).
	/// </summary>
	[Entity( KeyScheme.None )]
	public class PurchaseLines
	{
		/// <summary>
		/// No field here is marked as primary key.
		/// </summary>
		[Field(Length = 15, AllowsNulls = true)]
		public string OrderNumber { get; set; }
		[Field(AllowsNulls = true)]
		public int? LineNumber { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string LineStatus { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string CodeType { get; set; }
		/// <summary>
		/// LineCode is 50 long here, in PurchaseAllocations and in PurchaseReceiptAllocations, so a
		/// code fits in all three.
		/// </summary>
		[Field(Length = 50, AllowsNulls = true)]
		public string LineCode { get; set; }
		[Field(Length = 100, AllowsNulls = true)]
		public string LineDescription { get; set; }
		[Field(Length = 15, AllowsNulls = true)]
		public string LineUnit { get; set; }
		[Field(AllowsNulls = true)]
		public double? OrderQty { get; set; }
		[Field(AllowsNulls = true)]
		public double? RemainingQty { get; set; }
		[Field(AllowsNulls = true)]
		public double SysUniqueId { get; set; }
	}

	/// <summary>
	/// Where the quantity of a purchase order line is to be received (PURCHASEALLOCATIONS).
	/// </summary>
	[Entity( KeyScheme.None )]
	public class PurchaseAllocations
	{
		[Field(Length = 15, AllowsNulls = true)]
		public string OrderNumber { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string LineCode { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string AllocationType { get; set; }
		/// <summary>
		/// Warehouse and location are 20 long each, like LocationMaster's codes, so MakeLocation on
		/// them gives at most 41 characters.
		/// </summary>
		[Field(Length = 20, AllowsNulls = true)]
		public string AllocationWarehouse { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string AllocationLocation { get; set; }
		[Field(AllowsNulls = true)]
		public double? AllocationQty { get; set; }
		[Field(AllowsNulls = true)]
		public double HeaderSysUniqueId { get; set; }
		[Field(AllowsNulls = true)]
		public double SysUniqueId { get; set; }
	}

	/// <summary>
	/// What a receipt line puts where (PURCHASERECEIPTALLOCATIONS).
	/// </summary>
	[Entity( KeyScheme.None )]
	public class PurchaseReceiptAllocations
	{
		[Field(AllowsNulls = true)]
		public double SysUniqueId { get; set; }
		[Field(AllowsNulls = true)]
		public double HeaderSysUniqueId { get; set; }
		[Field(AllowsNulls = true)]
		public int ReceiptNumber { get; set; }
		[Field(Length = 15, AllowsNulls = true)]
		public string OrderNumber { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string CodeType { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string LineCode { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string AllocationType { get; set; }
		[Field(AllowsNulls = true)]
		public double ReceiptQty { get; set; }
		/// <summary>
		/// Same 20 + 20 lengths as the allocation columns, matching LocationMaster's codes.
		/// </summary>
		[Field(Length = 20, AllowsNulls = true)]
		public string ReceiptWarehouse { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string ReceiptLocation { get; set; }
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
	}
}
