// Stand-in for the maker's print server (WCF contract IPrint), written from the program's client
// contract (src/ServiceReference1). It renders nothing: it answers GetTemplates from templates.txt
// and keeps every print job it receives (XML data and key values) as files in a jobs folder.
// Run: mono PrintService.exe [url] [jobs folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace DrateVex.ServiceReference1
{
    [DataContract(Name = "PrintLabelTemplate", Namespace = "http://schemas.datacontract.org/2004/07/WELTEZA_RTP_Common.Service")]
    public class PrintLabelTemplate
    {
        [DataMember] public string DataQueryTag { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Extra { get; set; }
        [DataMember] public string Grouping { get; set; }
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Order { get; set; }
        [DataMember] public string User { get; set; }
        internal string[] Events;
    }

    [ServiceContract(Namespace = "http://tempuri.org/", Name = "IPrint")]
    public interface IPrint
    {
        [OperationContract(Action = "http://tempuri.org/IPrint/Print", ReplyAction = "http://tempuri.org/IPrint/PrintResponse")]
        string Print(string templateName, string order, string extra, string user, byte[] xmlData);

        [OperationContract(Action = "http://tempuri.org/IPrint/Print2", ReplyAction = "http://tempuri.org/IPrint/Print2Response")]
        string Print2(Dictionary<string, string> keyValues, byte[] xmlData);

        [OperationContract(Action = "http://tempuri.org/IPrint/GetTemplates", ReplyAction = "http://tempuri.org/IPrint/GetTemplatesResponse")]
        PrintLabelTemplate[] GetTemplates(Dictionary<string, string> fields);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class PrintService : IPrint
    {
        static string Here = AppDomain.CurrentDomain.BaseDirectory;
        readonly string jobs;
        int count;

        public PrintService(string jobs) { this.jobs = jobs; Directory.CreateDirectory(jobs); }

        static List<PrintLabelTemplate> Load()
        {
            return File.ReadAllLines(Path.Combine(Here, "templates.txt"))
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split('|'))
                .Select(f => new PrintLabelTemplate
                {
                    Id = f[0].Trim(), Name = f[0].Trim(), Description = f[1].Trim(), DataQueryTag = f[2].Trim(),
                    Events = f[3].Split(',').Select(e => e.Trim()).Where(e => e.Length > 0).ToArray()
                }).ToList();
        }

        static string Get(Dictionary<string, string> d, string key)
        {
            var k = d == null ? null : d.Keys.FirstOrDefault(x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase));
            return k == null ? "" : d[k] ?? "";
        }

        public PrintLabelTemplate[] GetTemplates(Dictionary<string, string> fields)
        {
            var ev = Get(fields, "Event");
            var r = Load().Where(t => t.Events.Length == 0 || t.Events.Contains(ev, StringComparer.OrdinalIgnoreCase)).ToArray();
            Say("GetTemplates Event={0}: {1}", ev, string.Join(",", r.Select(t => t.Id)));
            return r;
        }

        public string Print2(Dictionary<string, string> keyValues, byte[] xmlData)
        {
            var id = Get(keyValues, "TemplateId");
            if (!Load().Any(t => t.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
                return "ERR:Unknown label template '" + id + "'";
            return "OK:" + Keep(Get(keyValues, "Event") + "_" + id, keyValues, xmlData);
        }

        public string Print(string templateName, string order, string extra, string user, byte[] xmlData)
        {
            var kv = new Dictionary<string, string> { { "TemplateName", templateName }, { "Order", order }, { "Extra", extra }, { "User", user } };
            Keep(templateName, kv, xmlData);
            return "OK";
        }

        string Keep(string tag, Dictionary<string, string> keyValues, byte[] xmlData)
        {
            foreach (var c in Path.GetInvalidFileNameChars().Concat(new[] { ':', ' ' })) tag = tag.Replace(c, '_');
            var name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + (++count) + "-" + tag;
            File.WriteAllBytes(Path.Combine(jobs, name + ".xml"), xmlData ?? new byte[0]);
            File.WriteAllLines(Path.Combine(jobs, name + ".txt"), (keyValues ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value));
            Say("Job {0} ({1} bytes)", name, xmlData == null ? 0 : xmlData.Length);
            return name + ".xml";
        }

        /// <summary>
        /// A line on the console; a closed console (its starter gone) does not fail the call.
        /// </summary>
        static void Say(string format, params object[] args)
        {
            try { Console.WriteLine(format, args); }
            catch (IOException) { }
        }

        static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:8734/PrintService";
            var jobs = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Here, "jobs"));
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 64 << 20, HostNameComparisonMode = HostNameComparisonMode.Exact };
            binding.ReaderQuotas.MaxArrayLength = 64 << 20;
            using (var host = new ServiceHost(new PrintService(jobs), new Uri(url)))
            {
                host.AddServiceEndpoint(typeof(IPrint), binding, "");
                host.Open();
                Console.WriteLine("Print service stand-in on {0}, jobs in {1}. Enter or Ctrl+C stops it.", url, jobs);
                if (Console.In.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
