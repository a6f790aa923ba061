/*
 * Maps a quick-transfer line as an order number and a line code, both nullable.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class QuickTransferLine
	{
		[Field(Length=15, AllowsNulls=true)]
		public string OrderNumber { get; set; }
		[Field(Length=50, AllowsNulls=true)]
		public string LineCode { get; set; }
	}
}
