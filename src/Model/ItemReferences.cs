using OpenNETCF.ORM;

namespace DrateVex.Model
{
	/// <summary>
	/// Further barcodes of an item (ITEMBARCODES).
	/// </summary>
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemBarCodes
	{
		[Field(Length = 50, AllowsNulls = true)]
		public string ItemCode { get; set; }

		[Field(Length = 50, AllowsNulls = true)]
		public string ItemBarcode { get; set; }
	}

	/// <summary>
	/// The revisions of an item (ITEMREVISIONS).
	/// </summary>
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemRevisions
	{
		[Field(Length = 50, AllowsNulls = true)]
		public string ItemCode { get; set; }

		[Field(Length = 10, AllowsNulls = true)]
		public string RevisionNo { get; set; }
	}
}
