/*
 * Maps one line of a delivery being scan-packed: the code, description and unit required, the
 * required and delivered quantities, a line status and a pick category, tied to its header by
 * DeliveryNo.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity( KeyScheme.None )]
	public class ScanPackLine
	{
		[Field(Length=15, AllowsNulls=true)]
		public string OrderNumber { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? RequiredDate { get; set; }
		[Field(AllowsNulls = true)]
		public int? DeliveryNo { get; set; }
		[Field(AllowsNulls = true)]
		public int? LineNumber { get; set; }
		/// <summary>
		/// CodeType and LineStatus are the only columns declared non-null in this class.
		/// </summary>
		[Field( Length = 20, AllowsNulls = false)]
		public string CodeType { get; set; }
		[Field( Length = 50, AllowsNulls = true)]
		public string LineCode { get; set; }
		[Field( Length = 100, AllowsNulls = true)]
		public string LineDescription { get; set; }
		[Field( Length = 15, AllowsNulls = true)]
		public string LineUnit { get; set; }
		[Field(AllowsNulls = true)]
		public double RequiredQty { get; set; }
		/// <summary>
		/// DeliveryQty is nullable while RequiredQty is not, so DeliveryQty can stay null where
		/// RequiredQty reads as 0 until set.
		/// </summary>
		[Field(AllowsNulls = true)]
		public double? DeliveryQty { get; set; }
		[Field( Length=20, AllowsNulls=false )]
		public string LineStatus { get; set; }
		[Field(AllowsNulls = true)]
		public double? SalesLineSysId { get; set; }
		[Field(AllowsNulls = true)]
		public double SysUniqueId { get; set; }
		[Field( Length = 50, AllowsNulls = true )]
		public string PickCategory { get; set; }
	}
}
