/*
 * Maps a transfer-put order header keyed only by its non-null OrderNumber.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class TransferPutHeader
	{
		[Field(Length = 15, AllowsNulls = false, IsPrimaryKey = true)]
		public string OrderNumber { get; set; }
	}
}
