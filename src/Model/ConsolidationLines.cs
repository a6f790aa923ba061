/*
 * Maps one consolidated line of an order: code, description, unit, a required quantity, and
 * quantities split across staging and three zones.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity( KeyScheme.None )]
	public class ConsolidationLines
	{
		[Field( Length = 15, AllowsNulls = true )]
		public string OrderNumber { get; set; }
		[Field( Length = 50, AllowsNulls = true )]
		public string LineCode { get; set; }
		[Field( Length = 100, AllowsNulls = true )]
		public string LineDescription { get; set; }
		[Field( Length = 15, AllowsNulls = true )]
		public string LineUnit { get; set; }
		[Field( AllowsNulls = true )]
		public double RequiredQty { get; set; }
		/// <summary>
		/// StagingQty and the three zone quantities are declared non-null, so every row carries a
		/// value for each.
		/// </summary>
		[Field( AllowsNulls = false )]
		public double StagingQty { get; set; }
		[Field( AllowsNulls = false )]
		public double Zone1Qty { get; set; }
		[Field( AllowsNulls = false )]
		public double Zone2Qty { get; set; }
		[Field( AllowsNulls = false )]
		public double Zone3Qty { get; set; }
	}
}
