/*
 * Maps a put-away order header keyed only by its non-null OrderNumber.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class PutAwayHeader
	{
		[Field(Length = 15, AllowsNulls = false, IsPrimaryKey = true)]
		public string OrderNumber { get; set; }
	}
}
