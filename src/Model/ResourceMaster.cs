/*
 * Maps a resource by a required name of up to 30 characters and an optional number.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class ResourceMaster
	{
		[Field(Length=30, AllowsNulls=false)]
		public string ResourceName { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string ResourceNumber { get; set; }
	}
}
