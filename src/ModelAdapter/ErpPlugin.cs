using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using DrateVex.Common;
using DrateVex.Common.Interfaces.Plugin;
using DrateVex.Config;
using DrateVex.DbAdapter;
using DrateVex.Interface;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;

namespace DrateVex.ModelAdapter
{
    /// <summary>
    /// The plugin for the ERP's Firebird database, over the service's own adapters. Each call
    /// opens its own connection.
    /// </summary>
    internal class ErpPlugin : IPlugin, IGeneralData, ICustomPrintData
    {
        internal const string Name = "ABM";

        public T GetInterface<T>() where T : class
        {
            if (typeof(T) == typeof(IZohoAuthenticationManager))
                return (T)(object)new Stubs.ZohoAuthenticationManager();
            // Any other interface is served by this object when it implements it, and is null
            // otherwise.
            return this as T;
        }

        public Modules SupportedModules
        {
            get
            {
                return Modules.PickAndPack | Modules.Stocktake | Modules.Manufacturing | Modules.LabelPrinting | Modules.MaterialTransfer
                    | Modules.Consolidation | Modules.ScanPack | Modules.Replenish | Modules.StockAdjustment | Modules.ReceivePurchaseOrders | Modules.PutAway;
            }
        }

        public IEnumerable<string> ExtraInfo
        {
            get { return Run(a => a.GetInfo().Select(kv => kv.Key + "=" + kv.Value).ToList()); }
        }

        /// <summary>
        /// The adapter is cleared as soon as work returns, even on an exception. So callers build
        /// lists with ToList inside work.
        /// </summary>
        static T Run<T>(Func<FireBirdDbAdapter, T> work)
        {
            var adapter = new FireBirdDbAdapter();
            try
            {
                return work(adapter);
            }
            finally
            {
                adapter.ClearConnection();
            }
        }

        /// <summary>
        /// The active employees, limited by the Employees and EmployeeDepartments settings.
        /// </summary>
        public IEnumerable<DeviceOperator> GetUsers()
        {
            var settings = ProgramSettings.Instance;
            return Run(a => new EmployeeAdapter(a).Get(ProgramSettings.SplitValues(settings.EmployeeDepartments), ProgramSettings.SplitValues(settings.Employees))
                .Select(r => new DeviceOperator { Id = r.ResourceName, UserName = r.ResourceName, DisplayName = r.ResourceName, Barcode = r.ResourceNumber })
                .ToList());
        }

        public IEnumerable<LocationMaster> GetLocations()
        {
            return Run(a => new LocationAdapter(a).Get());
        }

        /// <summary>
        /// Runs a label query. Label queries are written for any ERP: "[name]" is read as a quoted
        /// name, each @parameter with the type of its value (text when it is text or null), and a
        /// select without a table reads one row.
        /// </summary>
        public DataSet GetData(IDictionary<string, object> parameters, string sqlScript)
        {
            // Comments are stripped first. Then "[Warehouse]" becomes "\"Warehouse\"", Firebird's
            // quoted name.
            var sql = Regex.Replace(Regex.Replace(sqlScript, "--.*", ""), @"\[([^\]]+)\]", "\"$1\"");
            // Firebird needs a FROM clause. RDB$DATABASE is its one-row system table.
            if (!Regex.IsMatch(sql, @"\bfrom\b", RegexOptions.IgnoreCase))
                sql += " from RDB$DATABASE";
            // One parameter per distinct name, ignoring case, however often it appears. "@Bin ...
            // @bin" gives one.
            var names = Regex.Matches(sql, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var values = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);
            Func<string, object> value = n => values.ContainsKey(n) ? values[n] : null;
            // Every use gets a declared type, e.g. cast(@Copies as integer) for an int. A name
            // with no value gets varchar(1000) and null.
            sql = Regex.Replace(sql, @"@(\w+)", m => "cast(" + m.Value + " as " + SqlType(value(m.Groups[1].Value)) + ")");
            return Run(a =>
            {
                var ds = new DataSet();
                // Text values go through Convert.ToString, which turns null into "". So a missing
                // @Copies becomes '', and nullif makes LABEL_COUNT null.
                ds.Tables.Add(a.ReadIntoTable("DATA", sql, names.Select(n => a.CreateParameter("@" + n, SqlType(value(n)) == Text ? Convert.ToString(value(n)) : value(n))).ToArray()));
                return ds;
            });
        }

        const string Text = "varchar(1000)";

        static string SqlType(object value)
        {
            if (value is DateTime) return "timestamp";
            if (value is decimal) return "decimal(18,4)";
            if (value is double || value is float) return "double precision";
            if (value is int || value is short) return "integer";
            if (value is long) return "bigint";
            // Strings, bools, null and any other type are passed as text.
            return Text;
        }

        public string GetDefaultQuery(string labelTypeName)
        {
            string query;
            // An unknown label type gives null.
            return DefaultQueries.TryGetValue(labelTypeName, out query) ? query : null;
        }

        static readonly Dictionary<string, string> DefaultQueries = new Dictionary<string, string>
        {
            { "LocationLabel", @"select lm.WAREHOUSECODE as [Warehouse], lm.LOCATIONCODE as [Bin], lm.LOCATION as [Location],
 lm.LOCATIONDESCRIPTION as [Description], coalesce(lm.BARCODE, lm.LOCATIONCODE) as [Barcode], cast(nullif(@Copies, '') as integer) as [LABEL_COUNT]
 from LOCATIONMASTER lm where lm.WAREHOUSECODE = @Warehouse and lm.LOCATIONCODE = @Bin" },
            { "InventoryLabelNO", @"select im.ITEMCODE as [ItemCode], im.ITEMDESCRIPTION as [Description], im.ITEMUNIT as [Unit],
 coalesce(im.ITEMBARCODE, im.ITEMCODE) as [Barcode], im.ONHANDQTY as [OnHand], cast(nullif(@Copies, '') as integer) as [LABEL_COUNT]
 from ITEMMASTER im where im.ITEMCODE = @ItemCode" }
        };
    }
}
