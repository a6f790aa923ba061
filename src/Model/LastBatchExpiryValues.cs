/*
 * Holds an item's batch number and expiry date; every field, including ExpiryDate, may be null.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class LastBatchExpiryValues
	{
		[Field(Length=50, AllowsNulls=true)]
		public string ItemCode { get; set; }
		[Field(Length=20, AllowsNulls=true)]
		public string BatchNo { get; set; }
		[Field(AllowsNulls=true)]
		public DateTime? ExpiryDate { get; set; }
	}
}
