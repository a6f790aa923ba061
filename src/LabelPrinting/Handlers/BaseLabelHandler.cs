/*
 * Sends label print jobs and print-availability checks to a remote print service on behalf of
 * derived handlers. A handler passes a data callback; PrintLabels and CanPrintLabels fetch the
 * templates visible to the operator and group, turn each callback item into a case-insensitive
 * dictionary, add the standard query fields, and hand the rows to CustomDataScriptHandler. For
 * printing, the resulting DataSet goes to the service as XML with its schema, together with the
 * parameters' key values. Both flows write parameters.TemplateId as they go, so afterwards it
 * names the last template handled.
 */
namespace DrateVex.LabelPrinting.Handlers
{
    using DrateVex.Config;

    using DrateVex.Common.Interfaces.LabelPrinting;

    using DrateVex.Interface;
    using DrateVex.Interface.LabelPrinting;
    using DrateVex.Model;
    using DrateVex.ServiceReference1;

    using DrateVex.Interfaces.Plugin;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;

    using DrateVex.LabelPrinting.Models;
    using DrateVex.LabelPrinting.Other;

    #region Base flow

    public class BaseLabelHandler
    {
        protected IPlugin Plugin { get; private set; }
        protected IDeviceInfo Device { get; private set; }

        public BaseLabelHandler(IPlugin plugin, IDeviceInfo device)
        {
            Plugin = plugin;
            Device = device;
        }

        /// <summary>
        /// Adds table tableName if it is missing, then adds one column per public property and one
        /// row per item. Columns are always added, so calling this twice for the same name and type
        /// throws on the duplicate column.
        /// </summary>
        protected void AddTableFromAnObject<T>(DataSet ds, IEnumerable<T> data, string tableName)
        {
            if (!ds.Tables.Contains(tableName))
            {
                ds.Tables.Add(tableName);
            }
            var table = ds.Tables[tableName];

            // Property order from GetProperties fixes both the column order and the order of
            // values in each row array, so both must come from this one list.
            var props = typeof(T).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                .ToList();
            props.ForEach(x =>
            {
                table.Columns.Add(x.Name, x.PropertyType);
            });
            foreach (T d in data)
            {
                table.Rows.Add(props.Select(t => t.GetValue(d, null)).ToArray());
            }
        }

        /// <summary>
        /// Maps each item to a dictionary of public property name to value with case-insensitive
        /// keys, so a lookup of "order" finds the Order property. Select is lazy, so the callback's
        /// items are read only when the caller enumerates. Two property names that differ only by
        /// case would make ToDictionary throw.
        /// </summary>
        protected IEnumerable<IDictionary<string, object>> MapValues<T>(IEnumerable<T> data)
        {
            var props = typeof(T).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            return
                data.Select(d => props.ToDictionary(t => t.Name, t => t.GetValue(d, null), StringComparer.OrdinalIgnoreCase));
        }

        void SendItToAPrinter(DataSet ds, PrintLabelParameters p)
        {
            var stream = new MemoryStream();
            // WriteSchema puts the table structure ahead of the rows, so column types travel with
            // the data in the single byte array sent.
            ds.WriteXml(stream, XmlWriteMode.WriteSchema);

            var client = new PrintClient();

            // An empty setting keeps the client's configured endpoint; any other value replaces
            // it, here and in GetTemplates.
            if (!string.IsNullOrEmpty(ProgramSettings.Instance.PrintServerAddress))
                client.Endpoint.Address = new EndpointAddress(ProgramSettings.Instance.PrintServerAddress);
            
            var result = client.Print2(p.KeyValues, stream.ToArray());
            client.Close();
            // The service reports failure in the returned text rather than by a fault:
            // "ERR:Printer offline" becomes an exception with the message "Printer offline", and
            // "ERROR:" is stripped the same way. Any other text counts as success.
            if (result.StartsWith("ERR:", StringComparison.InvariantCultureIgnoreCase))
                throw new Exception(result.Substring(4));
            if (result.StartsWith("ERROR:", StringComparison.InvariantCultureIgnoreCase))
                throw new Exception(result.Substring(6));
        }

        /// <summary>
        /// Returns the templates the service offers for this event, order and extra value, with the
        /// operator's user name and the device's group list sent for filtering.
        /// </summary>
        protected PrintLabelTemplate[] GetTemplates(string eventId, string order, string extra)
        {
            PrintClient client = new PrintClient();

            if (!string.IsNullOrEmpty(ProgramSettings.Instance.PrintServerAddress))
                client.Endpoint.Address = new EndpointAddress(ProgramSettings.Instance.PrintServerAddress);

            var p = new PrintLabelParameters
            {
                Event = eventId,
                Order = order,
                Extra = extra,
                User = Device.Operator.UserName,
                Group = Device.Grouping   // note: for multi groups the groups are seperated by comma in Grouping attribute
            };

            var result = client.GetTemplates(p.KeyValues);
            client.Close();
            return result;
        }

        protected IPrintLabelResult PrintLabels<T>(PrintLabelTypes type, PrintLabelParameters parameters, Func<PrintLabelParameters, IEnumerable<T>> getData)
        {
            var templates = GetTemplates(parameters.Event, parameters.Order, parameters.Extra);
            if (!templates.Any())
                throw new Exception("No available label templates defined" + (string.IsNullOrEmpty(Device.Grouping) ? "." : " for employee group(s):" + Device.Grouping));
            // With several templates the caller must pick one or more ids; with exactly one, it is
            // chosen automatically and replaces any given TemplateId.
            if (templates.Length > 1 && string.IsNullOrEmpty(parameters.TemplateId))
                throw new Exception("No label template selected!");
            else if (templates.Length == 1)
                parameters.TemplateId = templates[0].Id;

            // Ids that match no returned template are ignored, so a selection matching none prints
            // nothing and still returns success.
            var selectedTemplates = parameters.TemplateId.SplitCommaOrSemicolonValues();

            // The GetTemplates will return all that I have access to. It handles the selection, but the printing here must check who
            // has been selected from the client and only process those.
            foreach (var t in templates.Where(t => selectedTemplates.Contains(t.Id)))
            {
                // Build dataquery params list

                var data = MapValues(getData(parameters)).ToList();

                // if we do not have the params defined then add it for the decendent query
                if (!data.Any())
                {
                    data = new List<IDictionary<string, object>>() { new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) };
                    foreach (string key in parameters.KeyValues.Keys)
                        data[0][key] = parameters.KeyValues[key];
                }

                // These fields are written into every row after the item values, so an item
                // property with the same name, ignoring case, is overwritten.
                var stdInputFields = new StandardDataQueryInputFields
                {
                    TemplateQueryString = t.DataQueryTag,
                    LabelPrintEvent = parameters.Event,
                    Operator = parameters.User,
                    Device = parameters.Device,
                    Copies = parameters.Copies
                };
                var stdInputProperties = typeof(StandardDataQueryInputFields).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                data.ForEach(v =>
                {
                    foreach (var prop in stdInputProperties)
                        v[prop.Name] = prop.GetValue(stdInputFields, null);
                });


                // getData runs again for each selected template, so the callback must give the
                // same rows when called repeatedly.
                var ds = new CustomDataScriptHandler(Plugin, Device, parameters)
                    .GetData<T>(type, data);

                // Narrowed to the single template being sent; after the loop it holds the last
                // printed id rather than the caller's list.
                parameters.TemplateId = t.Id;
                SendItToAPrinter(ds, parameters);
            }
            return new SuccessPrintLabelResult("");
        }

        /// <summary>
        /// Checks templates in returned order, ignoring any existing selection, and stops at the
        /// first whose data script reports it can print. The result carries that check plus the id
        /// and description of every template, for the client to choose from.
        /// </summary>
        protected CanPrintResult CanPrintLabels<T>(PrintLabelTypes type, PrintLabelParameters parameters, Func<PrintLabelParameters, IEnumerable<T>> getData)
        {
            var templates = GetTemplates(parameters.Event, parameters.Order, parameters.Extra);
            if (!templates.Any())
                throw new Exception("No label templates defined" + (string.IsNullOrEmpty(Device.Grouping) ? "." : " for employee group(s):" + Device.Grouping));

            var result = new CanPrintResult();

            foreach (var t in templates)
            {
                // Build dataquery params list
                var data = MapValues(getData(parameters)).ToList();
                // add the params for the decendent query, to an empty set if there is no data
                if (!data.Any())
                    data.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
                // Unlike the print flow, key values are always merged into the first row,
                // overwriting same-named item values there, not only when no data came back.
                foreach (string key in parameters.KeyValues.Keys)
                    data[0][key] = parameters.KeyValues[key];

                var stdInputFields = new StandardCanPrintInputFields
                {
                    TemplateQueryString = t.DataQueryTag,
                    LabelPrintEvent = parameters.Event,
                    Operator = parameters.User,
                    Device = parameters.Device
                };
                var stdInputProperties = typeof(StandardCanPrintInputFields).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                data.ForEach(v =>
                {
                    foreach (var prop in stdInputProperties)
                        v[prop.Name] = prop.GetValue(stdInputFields, null);
                });

                result = new CustomDataScriptHandler(Plugin, Device, parameters)
                    .CanPrint<T>(type, data);

                // Records the template just checked, so after a break TemplateId names the
                // printable one, and otherwise the last one tried.
                parameters.TemplateId = t.Id;
                if (result.CanPrint)
                    break;
            }
            result.AssignTemplates(templates.Select(t => new KeyValuePair<string, string>(t.Id, t.Description)).ToList());
            return result;
        }

    }
    #endregion
}
