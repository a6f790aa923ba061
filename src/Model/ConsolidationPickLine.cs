/*
 * Stores consolidation picks in their own identity-keyed table, with every field and matching rule
 * inherited from TransferPickLine.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.Identity)]
	public class ConsolidationPickLine : TransferPickLine
	{
	}
	#endregion
}
