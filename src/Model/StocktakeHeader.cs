/*
 * Maps a stocktake count keyed by CountNo, with an optional reference, status and date and a
 * required SysUniqueId.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity( KeyScheme.None )]
	public class StocktakeHeader
	{
		[Field(AllowsNulls=false, IsPrimaryKey=true)]
		public int CountNo { get; set; }
		[Field( Length = 50, AllowsNulls = true )]
		public string CountReference { get; set; }
		[Field( Length = 50, AllowsNulls = true )]
		public string CountStatus { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? CountDate { get; set; }
		[Field( AllowsNulls = false )]
		public double SysUniqueId { get; set; }
	}
}
