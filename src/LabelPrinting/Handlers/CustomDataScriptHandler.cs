/*
 * Runs SQL scripts through the plugin's ICustomPrintData, both to decide whether labels can be
 * printed and to gather the rows they print from. For each parameter set the script is read from a
 * file in the custom query folder. When that file is missing, a default query is built and written
 * back so later calls reuse it. GetData merges every result into one DataSet table named by
 * GetTableName, repeating rows by LABEL_COUNT and setting label ids as SERIALISE asks. For SSCC
 * tables, new labels are stored through IPalletData, barcodes are applied, and the stored labels
 * are then updated with their SSCC and any extra columns.
 */
using DrateVex.Common.Interfaces.LabelPrinting;
using DrateVex.Common.Interfaces.Plugin;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interface.LabelPrinting;
using DrateVex.Interfaces.Model;
using DrateVex.Interfaces.Plugin;
using DrateVex.LabelPrinting.Models;
using DrateVex.LabelPrinting.Other;
using DrateVex.Repository;
using DrateVex.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DrateVex.LabelPrinting.Handlers
{
    public class CustomDataScriptHandler
    {
        protected IPlugin Plugin { get; private set; }
        protected IDeviceInfo Device { get; private set; }
        protected PrintLabelParameters Parameters { get; private set; }
        /// <summary>
        /// Set the first time an SSCC row with SERIALISE "2" is seen and never cleared, so on one
        /// instance the job's stored labels are deleted at most once, even across several GetData
        /// calls.
        /// </summary>
        private bool oldLabelsRemoved;
        public CustomDataScriptHandler(IPlugin plugin, IDeviceInfo device, PrintLabelParameters parameters)
        {
            Plugin = plugin;
            Device = device;
            Parameters = parameters;
        }

        /// <summary>
        /// Runs the can-print script once per parameter set and assigns each returned row onto the
        /// one shared CanPrintResult. A later row or set can overwrite fields set by an earlier
        /// one. An empty parameterList returns a new CanPrintResult without running any script.
        /// </summary>
        public CanPrintResult CanPrint<T>(PrintLabelTypes type, IEnumerable<IDictionary<string, object>> parameterList)
        {
            var canPrintResult = new CanPrintResult();
            // The file name is "OnCan" plus the type name without its first two characters; a type
            // named "XYPallet" would read "OnCanPallet.sql".
            var queryfile = AppInfo.CustomPrintLabelQueries + "OnCan" + type.ToString().Substring(2) + ".sql";
            var printdata = Plugin.GetInterface<ICustomPrintData>();
            // Checked before the loop, so a plugin without ICustomPrintData throws even when the
            // list is empty.
            if (printdata == null) throw new Exception("Plug in doesn't support printing..");

            foreach (var parameters in parameterList)
            {
                var script = "";
                if (File.Exists(queryfile))
                {
                    script = File.ReadAllText(queryfile);
                }
                // A file that exists but is empty counts as missing here. The generated default is
                // written back, and a failed write is swallowed so the generated script still runs
                // for this call.
                if (string.IsNullOrEmpty(script))
                {
                    try
                    {
                        script = QueryFileGenerator.GenerateDefaultCanDoQuery<T>();
                        System.IO.File.WriteAllText(queryfile, script);
                    }
                    catch (Exception) { }
                }
                var result = printdata.GetData(parameters, script);
                // When the script returns no tables, the result is left as it was for this
                // parameter set.
                if (result.Tables.Count > 0)
                {
                    foreach (DataRow row in result.Tables[0].Rows)
                    {
                        // The row's fields are assigned onto the shared result. Reading this set's
                        // rows stops once the returned object reports CanPrint, and the loop then
                        // moves on to the next parameter set.
                        if (ReadFields(row).AssignTo(canPrintResult).CanPrint)
                        {
                            break;
                        }
                    }
                }
            }
            return canPrintResult;

        }
        /// <summary>
        /// Sets every public instance property of StandardCanPrintOutputFields from the column with
        /// the same name, as a string. Each such property must therefore accept a string value.
        /// </summary>
        private StandardCanPrintOutputFields ReadFields(DataRow row)
        {
            var result = new StandardCanPrintOutputFields();
            typeof(StandardCanPrintOutputFields)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .ToList()
                .ForEach(p =>
                {
                    p.SetValue(result, ReadRow(row, p.Name));
                });
            return result;
        }
        /// <summary>
        /// A missing column gives "", and a DBNull value also converts to "".
        /// </summary>
        private string ReadRow(DataRow row, string field)
        {
            if (!row.Table.Columns.Contains(field))
            {
                return "";
            }
            return row[field].ToString();
        }
        /// <summary>
        /// Only "SSCC" makes NormaliseData store labels and apply barcodes. Both item types and any
        /// unlisted type fall back to the same "ITEMS" table.
        /// </summary>
        public string GetTableName<T>()
        {
            if (typeof(T) == typeof(SSCCLabel))
            {
                return "SSCC";
            }
            if(typeof(T) == typeof(ProductItem))
            {
                return "ITEMS";
            }
            if (typeof(T) == typeof(InventoryItem))
            {
                return "ITEMS";
            }
            if (typeof(T) == typeof(LocationDetails))
            {
                return "LOCATIONS";
            }
            return "ITEMS";
        }
        /// <summary>
        /// Unlike CanPrint, an existing but empty query file is run as it is. A missing file falls
        /// back first to the plugin's default query for the type name, then to a query generated
        /// from T. The results of all parameter sets are merged into the one returned DataSet.
        /// </summary>
        public DataSet GetData<T>(PrintLabelTypes type, IEnumerable<IDictionary<string, object>> parameterList)
        {
            // The file name is the full type name plus ".sql", with no prefix.
            var queryfile = AppInfo.CustomPrintLabelQueries + type.ToString() + ".sql";
            var printdata = Plugin.GetInterface<ICustomPrintData>();
            if (printdata == null) throw new Exception("Plug in doesn't support printing..");
            DataSet ds = new DataSet();

            foreach (var parameters in parameterList)
            {
                var script = "";
                if (File.Exists(queryfile))
                {
                    script = File.ReadAllText(queryfile);
                }
                else
                {
                    script = printdata.GetDefaultQuery(type.ToString());
                    try
                    {
                        if (string.IsNullOrEmpty(script))
                        {
                            script = QueryFileGenerator.GenerateDefaultDataQuery<T>();
                        }
                        // Written even when the plugin supplied the script; a failed write is
                        // swallowed.
                        System.IO.File.WriteAllText(queryfile, script);
                    }
                    catch (Exception) { }
                }
                var data = printdata.GetData(parameters, script);
                // NormaliseData adds to ds in place, so its return value is not needed here.
                NormaliseData(data, GetTableName<T>(), ds);
            }
            return ds;
        }

        /// <summary>
        /// Copies the first table of one plugin result into the shared table, importing each source
        /// row once per label. The source DataSet must hold at least one table.
        /// </summary>
        private DataSet NormaliseData(DataSet ds, string tableName, DataSet totalDataSet)
        {
            // The existing table is reused so that rows from several parameter sets build up in
            // one table.
            var totalTable = totalDataSet.Tables.Contains(tableName) ? totalDataSet.Tables[tableName] : new DataTable(tableName);
            var transactionStore = new TransactionStore();

            DataSetUtilities.EnsureColumnsExists<StandardDataQueryOutputFields>(ds.Tables[0]);
            List<IPalletLabelDetails> labels;
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                // Columns that first appear in a later set are added as they are found; rows
                // imported earlier have no value in them.
                if (!totalTable.Columns.Contains(column.ColumnName))
                {
                    totalTable.Columns.Add(column.ColumnName, column.DataType);
                }
            }

            labels = new List<IPalletLabelDetails>();


            foreach (DataRow row in ds.Tables[0].Rows)
            {
                var value = DataSetUtilities.Read<StandardDataQueryOutputFields>(row);
                // A null count means one label. A count of zero or less skips the loop, so that
                // row is never imported. A count of 3 imports the row three times, with
                // LABEL_INDEX set to 1, 2 and 3.
                var labelCount = value.LABEL_COUNT ?? 1;
                for (int c = 1; c <= labelCount; c++)
                {
                    value.LABEL_INDEX = c;
                    value.LABEL_COUNT = labelCount;
                    // "1" takes an id from the "LABELS" generator, and "2" stores a label and uses
                    // the PalletId the plugin returns. Any other value keeps the row's own
                    // UniqueLabelId on every copy.
                    if(value.SERIALISE == "1")
                    {
                        value.UniqueLabelId = DrateVex.Services.Resolver.Resolve<DrateVex.Services.IGenerator>().GetGenerator("LABELS");
                    }
                    if (value.SERIALISE == "2")
                    {
                        // Stored labels for this job are deleted once, before the first new one is
                        // stored, so a reprint replaces them instead of adding to them.
                        if (tableName == "SSCC" && !oldLabelsRemoved)
                        {
                            RemoveOldLabels(Parameters.JobID);
                            oldLabelsRemoved = true;
                        }
                        var label = GenerateLabel(row, tableName);
                        value.UniqueLabelId = label.PalletId;
                        labels.Add(label);
                    }
                    // The source row is overwritten on each pass before ImportRow copies it, so
                    // each imported copy keeps its own index and id.
                    DataSetUtilities.Write<StandardDataQueryOutputFields>(row, value);
                    totalTable.ImportRow(row);
                }
            }
            // Added only the first time; after that the existing table has already been changed in
            // place.
            if (!totalDataSet.Tables.Contains(tableName))
            {
                totalDataSet.Tables.Add(totalTable);
            }

            // ApplySSCC recomputes barcodes for every row in the first table of the merged set,
            // including rows imported for earlier parameter sets.
            if (tableName == "SSCC")
            {
                PalletLabelHandler.ApplySSCC(totalDataSet);
                if (labels.Any())
                {
                    // Labels were inserted with the row's PrintJobId. Here the request's job id
                    // replaces it before the update is sent.
                    labels.ForEach(l => l.PrintJobId = Parameters.JobID);
                    UpdateLabelInfo(totalDataSet, labels);
                }
            }

            return totalDataSet;
        }



        private void RemoveOldLabels(string jobid)
        {
            var plugindata = Plugin.GetInterface<IPalletData>();
            if (plugindata == null) throw new Exception("Plug in doesn't support storing pallet labels.");
            plugindata.DeleteLabelsByJobID(jobid);
        }

        /// <summary>
        /// Links each row of the first table to a label whose PalletId equals the row's
        /// UniqueLabelId. Rows with no match in this batch are skipped. A matched label gets the
        /// row's SSCC and every column not named like an IPalletLabelDetails property; a "Customer"
        /// column, for example, would go into CustomFields["Customer"]. All labels are then sent in
        /// a single UpdateLabels call.
        /// </summary>
        private void UpdateLabelInfo(DataSet ds, List<IPalletLabelDetails> labels)
        {
            var fields = typeof(IPalletLabelDetails)
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty)
                .Select(t => t.Name)
                .ToArray();
            List<string> cols = new List<string>();
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                cols.Add(column.ColumnName);
            }
            // Custom fields which exists inside dataset
            var customFields = cols.Except(fields, StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                var rowData = DataSetUtilities.Read<StandardDataQueryOutputFields>(row);
                // When several labels share an id, only the first one is updated.
                var label = labels.Where(t => rowData.UniqueLabelId == t.PalletId).FirstOrDefault();
                if (label != null)
                {
                    label.SSCC = DataSetUtilities.Read<SSCCBarcodesInfo>(row).SSCC;
                    foreach (var field in customFields)
                    {
                        label.CustomFields[field] = row[field];
                    }
                }
            }
            var plugindata = Plugin.GetInterface<IPalletData>();
            if (plugindata == null) throw new Exception("Plug in doesn't support storing pallet labels.");
            plugindata.UpdateLabels(labels);
        }

        /// <summary>
        /// Builds a label from the row read as SSCCLabel. HeaderId falls back to Order when it is
        /// empty, and Quantity defaults to 1. PalletId and SSCC start blank because the plugin's
        /// InsertLabel result supplies the id, and UpdateLabelInfo fills in the SSCC once barcodes
        /// exist.
        /// </summary>
        private IPalletLabelDetails GenerateLabel(DataRow row, string tableName)
        {
            if (tableName != "SSCC") throw new Exception("Only SSCC label types can insert pallet barcodes.");
            var plugindata = Plugin.GetInterface<IPalletData>();
            if (plugindata == null) throw new Exception("Plug in doesn't support storing pallet labels.");

            var sscc = DataSetUtilities.Read<SSCCLabel>(row);
            var label = new Label
            {
                HeaderId = string.IsNullOrEmpty(sscc.HeaderId)? sscc.Order: sscc.HeaderId,
                ItemCode = sscc.ProductCode,
                BatchNo = sscc.Batch,
                ExpiryDate = sscc.Expiry,
                SerialNo = sscc.Serial,
                Colour = "",
                Grade = "",
                RevisionNo = "",
                Size = "",
                PalletId = 0,
                Quantity = sscc.Qty ?? 1,
                Unit = sscc.Unit,
                SSCC = "",
                Created = DateTime.Now,
                PrintJobId = sscc.PrintJobId
                
            };
            return plugindata.InsertLabel(label);
        }

        /// <summary>
        /// Plain holder of IPalletLabelDetails values; the constructor creates CustomFields so a
        /// new instance never has it null.
        /// </summary>
        class Label : IPalletLabelDetails
        {
            public Label()
            {
                CustomFields = new Dictionary<string, object>();
            }
            public long PalletId { get; set; }
            public string HeaderId { get; set; }
            public string SSCC { get; set; }
            public string ItemCode { get; set; }
            public decimal Quantity { get; set; }
            public string Unit { get; set; }
            public string SerialNo { get; set; }
            public string Colour { get; set; }
            public string Grade { get; set; }
            public string Size { get; set; }
            public string RevisionNo { get; set; }
            public string BatchNo { get; set; }
            public DateTime? ExpiryDate { get; set; }
            public DateTime Created { get; set; }
            public string PrintJobId { get; set; }
            public IDictionary<string, object> CustomFields
            {
                get; set;
            }
        }
    }
}
