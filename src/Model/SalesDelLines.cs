using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	/// <summary>
	/// A line of a sales delivery (SALESDELLINES).
	/// </summary>
	[Entity( KeyScheme.None )]
	public class SalesDelLines
	{
		[Field(Length=15, AllowsNulls=true)]
		public string OrderNumber { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? RequiredDate { get; set; }
		[Field(AllowsNulls = true)]
		public int? DeliveryNo { get; set; }
		[Field(AllowsNulls = true)]
		public int? LineNumber { get; set; }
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
		[Field(AllowsNulls = true)]
		public double? RemainingQty { get; set; }
		[Field(AllowsNulls = true)]
		public double FreeTopicKQty { get; set; }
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

	/// <summary>
	/// The pick category of a delivery line, sent to the scanner with the delivery.
	/// </summary>
	[Entity( KeyScheme.None )]
	public class LineCategory
	{
		[Field(AllowsNulls = false)]
		public double LineId { get; set; }
		[Field( Length = 50, AllowsNulls = true )]
		public string PickCategory { get; set; }
	}
}
