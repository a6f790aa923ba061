using System;
using System.ComponentModel;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	/// <summary>
	/// A stock location. The ERP keeps it in LOCATIONMASTER (warehouse and location code); the
	/// admin site keeps its own values for it (barcode, flags, sequence, size) in locations.ds,
	/// keyed by Location ("Warehouse:Location").
	/// </summary>
	[Entity(KeyScheme.None)]
	public class LocationMaster
	{
		/// <summary>
		/// 41 is the room needed for a 20-character warehouse code, the ':' and a 20-character
		/// location code.
		/// </summary>
		[Field(Length = 41, AllowsNulls = false, IsPrimaryKey = true, RequireUniqueValue = true)]
		public string Location { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string WarehouseCode { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string LocationCode { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string LocationDescription { get; set; }
		[Field(AllowsNulls = true)]
		public int? LocationSequence { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string Barcode { get; set; }
		[Field(AllowsNulls = true)]
		public int Flags { get; set; }
		[Field(AllowsNulls = true)]
		public int? Sequence { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string PhysicalLocation { get; set; }
		[Field(AllowsNulls = true)]
		public double? Width { get; set; }
		[Field(AllowsNulls = true)]
		public double? Height { get; set; }
		[Field(AllowsNulls = true)]
		public double? Depth { get; set; }
		[Field(AllowsNulls = true)]
		public bool Ignore { get; set; }
		[Field(AllowsNulls = true)]
		public int WarehouseID { get; set; }

		/// <summary>
		/// "Location" or "Warehouse:Location".
		/// </summary>
		public static LocationMaster Decode(string location)
		{
			// Without a ':' WarehouseCode is "" and LocationCode is the whole string. A null
			// location gives "" and null.
			var lm = new LocationMaster { Location = location };
			lm.WarehouseCode = LocationHelper.ExtractSite(location);
			lm.LocationCode = LocationHelper.ExtractBin(location);
			return lm;
		}
	}

	/// <summary>
	/// Each value is its own bit, so values combine. For example, Zone with Pick Face is 2 | 8 =
	/// 10.
	/// </summary>
	[Flags]
	public enum LocationFlags
	{
		[Description("User")]
		User = 1,
		[Description("Zone")]
		Zone = 2,
		[Description("Consolidation")]
		LOCATION_FLAG_CONSOLIDATION = 4,
		[Description("Pick Face")]
		LOCATION_FLAG_PICKFACE = 8
	}

	/// <summary>
	/// A location is written "site:bin".
	/// </summary>
	public static class LocationHelper
	{
		public static string MakeLocation(string warehouse, string bin)
		{
			// A null part is concatenated as empty. For example, MakeLocation(null, "A1") gives
			// ":A1".
			return warehouse + ":" + bin;
		}

		public static string ExtractSite(string location)
		{
			var pos = (location ?? "").IndexOf(':');
			// The split is at the first ':' only, so "W1:A:3" gives site "W1" and bin "A:3".
			return pos < 0 ? "" : location.Substring(0, pos);
		}

		public static string ExtractBin(string location)
		{
			var pos = (location ?? "").IndexOf(':');
			return pos < 0 ? location : location.Substring(pos + 1);
		}

		public static string GetSite(this LocationMaster m)
		{
			return ExtractSite(m.Location);
		}

		public static string GetBin(this LocationMaster m)
		{
			return ExtractBin(m.Location);
		}
	}
}
