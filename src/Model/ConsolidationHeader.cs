/*
 * Maps a consolidation order header keyed by OrderNumber, with its ConsolidationLines declared
 * one-to-many through that same field.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity( KeyScheme.None )]
	public class ConsolidationHeader
	{
		[Field( Length = 15, AllowsNulls = false, IsPrimaryKey = true )]
		public string OrderNumber { get; set; }

		[Reference(
			typeof( ConsolidationLines ),
			"OrderNumber",
			ReferenceType=ReferenceType.OneToMany)]
		internal ConsolidationLines[] ConsolidationLines { get; set; }
	}
}
