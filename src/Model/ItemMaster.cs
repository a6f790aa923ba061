/*
 * Maps the item master and its per-item lookup tables: units, colours, sizes, grades, batches,
 * pack sizes, dimensions, level codes and stock rows. ItemMaster converts quantities between an
 * item's units and its base unit using ItemUnits rows, which UpdateItemUnits (or the property
 * setter) must load before any conversion is called. GetAdjustedBaseQty totals picks or inventory
 * rows in base units through the per-row GetBaseQty overloads. Inventory rows also feed
 * BasePick.PopulateFromInventory.
 */
using OpenNETCF.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DrateVex.ModelAdapter;

namespace DrateVex.Model
{
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemMaster
	{
		[Field(Length = 50, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
		public string ItemCode { get; set; }

		[Field(Length = 100, AllowsNulls = true)]
		public string ItemDescription { get; set; }

		[Field(Length = 15, AllowsNulls = true)]
		public string ItemUnit { get; set; }

		[Field(Length = 50, AllowsNulls = true, RequireUniqueValue = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemBarCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string ItemCategory { get; set; }

		[Field(AllowsNulls = true)]
		public double? OnHandQty { get; set; }

		[Field(AllowsNulls = true)]
		public double? SupplyQty { get; set; }

		[Field(AllowsNulls=true)]
		public double? DemandQty { get; set; }

		[Field(AllowsNulls=true)]
		public double? AvailableQty { get; set; }

		[Field(AllowsNulls=true)]
		public double? FreeQty { get; set; }

		[Field(AllowsNulls=false)]
		public double LastCost { get; set; }

		[Field(AllowsNulls=false)]
		public double StandardCost { get; set; }

		[Field(AllowsNulls=false)]
		public double AverageCost { get; set; }

		[Field(Length=20, AllowsNulls=true)]
		public string DefaultIssueWhouse { get; set; }

		[Field(Length=20, AllowsNulls=true)]
		public string DefaultReceiptWhouse { get; set; }

		[Field(Length=20, AllowsNulls=true)]
		public string DefaultIssueLocation { get; set; }

		[Field(Length=20, AllowsNulls=true)]
		public string DefaultReceiptLocation { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 SerialTracked { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 ExpiryTracked { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 RevisionTracked { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 BatchTracked { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 ColourTracked { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 GradeTracked { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 SizeTracked { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 QtyDimPackSize { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 BatchRestricted { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 GradeRestricted { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 SizeRestricted { get; set; }

		[Field(AllowsNulls=false)]
		public Int16 ColourRestricted { get; set; }

		[Field(Length=30, AllowsNulls=true)]
		public string AdditionalField_1 { get; set; }
		
		/// <summary>
		/// Stays null until UpdateItemUnits or the setter assigns it. Every conversion method loops
		/// over it and throws NullReferenceException while it is null.
		/// </summary>
		ItemUnits[] _ItemUnits;
		
		internal ItemUnits[] ItemUnits 
		{
			get { return _ItemUnits; }
			set { _ItemUnits = value; }
		}
		
		/// <summary>
		/// Replaces the cached array with the adapter's rows for the current ItemCode. Call it
		/// again if ItemCode changes, or conversions will use another item's units.
		/// </summary>
		internal void UpdateItemUnits(ItemMasterAdapter ima)
		{
			_ItemUnits = ima.GetItemUnits(this.ItemCode).ToArray();
		}
		
        /// <summary>
        /// Converts each pick to base units before summing, so picks in mixed units can be
        /// totalled. Example: 2 BOX at factor 12 plus 5 EA with no unit row gives 24 + 5 = 29. An
        /// empty sequence gives 0.
        /// </summary>
        internal double GetAdjustedBaseQty(IEnumerable<IPick> picks)
        {
            var sum = picks.Sum(i => GetBaseQty(i));
            return AdjustNumber(sum);
        }

        /// <summary>
        /// Same total as for picks; an inventory row with a null InventoryQty adds 0.
        /// </summary>
        internal double GetAdjustedBaseQty(IEnumerable<Inventory> inv)
        {
            var sum = inv.Sum(i => GetBaseQty(i));
            return AdjustNumber(sum);
        }

        internal double GetBaseQty(IPick p)
        {
            return GetBaseQty(p.ItemUnit, p.Qty);
        }
        
        internal double GetBaseQty(Inventory p)
        {
            return GetBaseQty(p.InventoryUnit, p.InventoryQty.HasValue ? p.InventoryQty.Value : 0);            
        }
        
        /// <summary>
        /// Uses the first ItemUnits row whose ToUnit equals unit exactly (case-sensitive) and
        /// multiplies by its factor, rounding to 6 decimals; a null factor counts as 1. If no row
        /// matches, qty comes back unrounded, as if already in base units. Example: unit BOX at
        /// factor 12 and qty 2.5 gives 30.
        /// </summary>
        internal double GetBaseQty(string unit, double qty)
        {
            foreach (var y in this.ItemUnits)
            {
                if (y.ToUnit == unit)
                    return Math.Round(qty * (y.ConversionFactor.HasValue ? y.ConversionFactor.Value : 1), 6);
            }
            return qty;
        }

        /// <summary>
        /// The reverse of GetBaseQty: divides by the first matching factor and rounds to 6
        /// decimals. Example: 30 base at factor 12 gives 2.5. A factor of 0 gives infinity or NaN
        /// from double division rather than an exception. An unknown unit returns baseQty
        /// unchanged.
        /// </summary>
        internal double GetUnitQty(string unit, double baseQty)
        {
            foreach (var y in this.ItemUnits)
            {
                if (y.ToUnit == unit)
                    return Math.Round(baseQty / (y.ConversionFactor.HasValue ? y.ConversionFactor.Value : 1), 6);
            }
            return baseQty;
        }
        
        /// <summary>
        /// Returns the sum unchanged. Both GetAdjustedBaseQty overloads pass their totals through
        /// this single point.
        /// </summary>
        internal double AdjustNumber(double sum)
        {
            return sum;
        } 

        /// <summary>
        /// Uses an absolute tolerance of 1e-5 with strict less-than. Example: 0.1 + 0.2 against 0.3
        /// differs by about 5.5e-17 and counts as equal. The 6-decimal rounding in the conversions
        /// moves a value by at most 5e-7, well inside the tolerance.
        /// </summary>
        internal static bool IsSame(double a, double b)
        {
            return (Math.Abs(a - b) < 1e-5);
        }
	}
	#endregion

	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemColours
	{
		[Field(Length = 50, AllowsNulls = true)]
		public string ItemCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string ColourCode { get; set; }
	}
	#endregion
	
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class Inventory
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string WarehouseCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string LocationCode { get; set; }

		[Field(Length = 15, AllowsNulls = true)]
		public string InventoryUnit { get; set; }

		[Field(AllowsNulls = true)]
		public Double? InventoryQty { get; set; }

		[Field(Length = 30, AllowsNulls = true)]
		public string SerialNo { get; set; }

		[Field(AllowsNulls = true)]
		public DateTime? ExpiryDate { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string BatchNo { get; set; }

		[Field(Length = 10, AllowsNulls = true)]
		public string RevisionNo { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string ItemGrade { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string ItemColour { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string ItemSize { get; set; }

		[Field		(AllowsNulls = false)]
		public int LocationSequence { get; set; }

        /// <summary>
        /// A null InventoryQty or ExpiryDate prints as empty text after its tag.
        /// </summary>
        public string PrintFormated()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("Ic:{0} Iu:{1} Qty:{2} Wh:{3} Lc:{4}", 
                                this.ItemCode, this.InventoryUnit, this.InventoryQty, this.WarehouseCode, this.LocationCode);

            sb.AppendFormat(" ---- Sn:{0} Ed:{1} Bn:{2} Rn:{3} Gr:{4} Cl:{5} Sz:{6}",
                                this.SerialNo, this.ExpiryDate, this.BatchNo, this.RevisionNo, this.ItemGrade, this.ItemColour, this.ItemSize);

            return sb.ToString();
        }
	}	
	#endregion
	
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class InventorySummary
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string WarehouseCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string LocationCode { get; set; }

		[Field(Length = 15, AllowsNulls = true)]
		public string InventoryUnit { get; set; }

		[Field(AllowsNulls = true)]
		public Double InventoryQty { get; set; }
	}	
	#endregion
	
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemSizes
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string SizeCode { get; set; }
	}
	#endregion

	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemPackSizes
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 50, AllowsNulls = false)]
		public string PackSize { get; set; }

		[Field(AllowsNulls = true)]
		public double? ConversionFactor { get; set; }
	}       
	#endregion
	
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemUnits
	{
		// Most live transaction require this table to retrieve converional factor back to base unit
		// as not all needed quantities are going to be populated.
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 15, AllowsNulls = false)]
		public string ToUnit { get; set; }

		[Field(AllowsNulls = true)]
		public double? ConversionFactor { get; set; }
	}       
	#endregion
	
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemGrades
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string GradeNo { get; set; }
	}
	#endregion
	
	#region  Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemLevelCodes
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(AllowsNulls = true)]
		public int? LevelCode { get; set; }
	}
	#endregion
	
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemDimensions
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 15, AllowsNulls = true)]
		public string InventoryUnit { get; set; }

		[Field(AllowsNulls = true)]
		public double? ItemUnitWeight { get; set; }

		[Field(AllowsNulls = true)]
		public double? ItemUnitVolume { get; set; }

		[Field(AllowsNulls = true)]
		public double? ItemUnitArea { get; set; }

		[Field(AllowsNulls = true)]
		public double? ItemUnitLength { get; set; }

		[Field(AllowsNulls = true)]
		public double? ItemUnitWidth { get; set; }
	}
	#endregion
	
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.None)]
	public class ItemBatches
	{
		[Field(Length = 50, AllowsNulls = false, SearchOrder = FieldSearchOrder.Ascending)]
		public string ItemCode { get; set; }

		[Field(Length = 20, AllowsNulls = true)]
		public string BatchNo { get; set; }

		[Field(Length = 50, AllowsNulls = true)]
		public string BatchDescription { get; set; }
	}
	#endregion
}
