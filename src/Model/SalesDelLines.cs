using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	/// <summary>
	/// A line of a sales delivery (SALESDELLINES): the columns of ScanPackLine and the quantities
	/// still to pick.
	/// </summary>
	[Entity( KeyScheme.None )]
	public class SalesDelLines : ScanPackLine
	{
		[Field(AllowsNulls = true)]
		public double? RemainingQty { get; set; }
		[Field(AllowsNulls = true)]
		public double FreeTopicKQty { get; set; }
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
