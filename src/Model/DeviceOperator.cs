using System.Collections.Generic;
using DrateVex.Common.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	/// <summary>
	/// A scanner operator: an ERP user with the values the admin site keeps for it (operators.ds).
	/// </summary>
	[Entity(KeyScheme.None)]
	public class DeviceOperator : IDeviceOperator
	{
		[Field(Length = 50, AllowsNulls = false, IsPrimaryKey = true, RequireUniqueValue = true)]
		public string Id { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string UserName { get; set; }
		[Field(Length = 50, AllowsNulls = true)]
		public string Barcode { get; set; }
		[Field(AllowsNulls = true)]
		public bool Inactive { get; set; }
		[Field(Length = 20, AllowsNulls = true)]
		public string Warehouse { get; set; }
		[Field(Length = 100, AllowsNulls = true)]
		public string DisplayName { get; set; }
		[Field(Length = 100, AllowsNulls = true)]
		public string PinHash { get; set; }
		[Field(AllowsNulls = true)]
		public int Restrictions { get; set; }
		[Field(Length = 200, AllowsNulls = true)]
		public string Grouping { get; set; }
	}

	/// <summary>
	/// The columns added to the operators table after its first release, for stores made before.
	/// </summary>
	public static class DataModelChangeRegister
	{
		public static IEnumerable<SchemaChange> Get()
		{
			return new[]
			{
				new SchemaChange { ColumnName = "Restrictions", TypeDetails = "INTEGER" },
				new SchemaChange { ColumnName = "Grouping", TypeDetails = "TEXT" }
			};
		}
	}
}
