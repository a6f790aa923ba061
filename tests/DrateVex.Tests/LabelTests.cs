using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// The print server stand-in for the label tests, run from a copy of its build output so that
    /// its templates.txt and jobs folder are the tests' own. It listens on 127.0.0.1:8734 (the
    /// program's default endpoint) when that port is free, otherwise on a free port that the
    /// settings name in PrintServerAddress, and is stopped when the test run ends.
    /// (Not an xunit class fixture: the hosted program's WCF client scans the types of this
    /// assembly, and a type implementing an xunit interface cannot load there.)
    /// </summary>
    public class PrintStandIn
    {
        static PrintStandIn instance;
        public static PrintStandIn Instance { get { return instance ?? (instance = new PrintStandIn()); } }

        readonly string dir = Path.Combine(Path.GetTempPath(), "dratevex-printstandin-" + Guid.NewGuid().ToString("N"));
        readonly string templates;
        readonly Process process;
        public readonly string Jobs;
        public readonly string Setting = "";

        public static bool Open(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", port); return true; } }
            catch (SocketException) { return false; }
        }

        public static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        PrintStandIn()
        {
            var bin = Path.Combine(Erp.Root, "stubs/PrintService/bin/Debug/net48");
            Directory.CreateDirectory(dir);
            foreach (var f in new[] { "PrintService.exe", "PrintService.exe.config", "templates.txt" })
                File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
            templates = Path.Combine(dir, "templates.txt");
            Jobs = Path.Combine(dir, "jobs");

            var port = 8734;
            if (Open(port))
            {
                port = FreePort();
                Setting = "PrintServerAddress=http://127.0.0.1:" + port + "/PrintService\n";
            }
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" http://127.0.0.1:{1}/PrintService \"{2}\"", Path.Combine(dir, "PrintService.exe"), port, Jobs))
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            process.BeginOutputReadLine();
            for (var i = 0; i < 100 && !Open(port); i++) System.Threading.Thread.Sleep(200);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
        }

        void Stop()
        {
            if (!process.HasExited) process.Kill();
        }

        public int Count { get { return Directory.GetFiles(Jobs, "*.xml").Length; } }

        /// <summary>
        /// The XML of the jobs received after the first count jobs, oldest first.
        /// </summary>
        public string[] JobsAfter(int count)
        {
            return Directory.GetFiles(Jobs, "*.xml").OrderBy(f => int.Parse(Regex.Match(Path.GetFileName(f), @"^[^-]+-[^-]+-[^-]+-(\d+)-").Groups[1].Value))
                .Skip(count).Select(File.ReadAllText).ToArray();
        }

        /// <summary>
        /// Runs the action while the stand-in offers no templates at all.
        /// </summary>
        public void WithoutTemplates(Action action)
        {
            var text = File.ReadAllText(templates);
            File.WriteAllText(templates, "# none\n");
            try { action(); }
            finally { File.WriteAllText(templates, text); }
        }
    }

    /// <summary>
    /// Label printing (PrintLabel2, CanPrintLabels) over /Api from a scanner session with a
    /// signed-on operator, to the print server stand-in, with data from the ERP tables.
    /// </summary>
    public class LabelTests
    {
        readonly PrintStandIn printer = PrintStandIn.Instance;

        static string Call(string action, string token, string parameters)
        {
            var r = WebHost.Instance.Send("POST", "/Api/" + action, "", Encoding.UTF8.GetBytes("parameters=" + Uri.EscapeDataString(parameters)),
                new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" }, { "al-token", token } });
            Assert.Equal(200, r.Status);
            return r.Text;
        }

        string Session(Erp erp, string settings = null)
        {
            WebHost.Instance.WriteSettings(erp.Settings(settings ?? printer.Setting));
            return WebHost.Instance.RegisterSession("SN12345678", "Alice Smith");
        }

        static void Ok(string answer, string what)
        {
            Assert.True(answer.StartsWith("OK:"), what + ": " + answer);
        }

        [Fact]
        public void LocationLabelPrintsTheLocationFromTheErp()
        {
            using (var erp = new Erp())
            {
                var token = Session(erp);
                var before = printer.Count;
                Assert.Equal("OK:", Call("PrintLabel2", token, "Event=LocationLabel;Order=Main:A-01-01;Copies=2;"));
                var job = printer.JobsAfter(before).Single();
                Assert.Contains("<Description>Aisle A bay 1 level 1</Description>", job);
                Assert.Contains("<LABEL_INDEX>2</LABEL_INDEX>", job);
            }
        }

        [Fact]
        public void ProductLabelPrintsTheItemFromTheErp()
        {
            using (var erp = new Erp())
            {
                var token = Session(erp);
                var before = printer.Count;
                Assert.Equal("OK:", Call("PrintLabel2", token, "Event=InventoryLabelNO;Order=WIDGET-100;Copies=1;"));
                var job = printer.JobsAfter(before).Single();
                Assert.Contains("<Description>Widget 100 mm</Description>", job);
                Assert.Contains("<OnHand>75</OnHand>", job);
            }
        }

        [Fact]
        public void CanPrintLabelsAnswersTheEncodedResult()
        {
            using (var erp = new Erp())
            {
                var token = Session(erp);
                Assert.Equal("OK:CANPRINT=1;MAXCOPIES=100;CONFIRMLABELS=0;SHOWWINDOW=1;MESSAGE=;TEMPLATES=LOCATION=Location label",
                    Call("CanPrintLabels", token, "Event=LocationLabel;Order=Main:A-01-01;"));
                // A location the ERP doesn't know gives the query no location rows; it still runs.
                Ok(Call("CanPrintLabels", token, "Event=LocationLabel;Order=Main:Z-99-99;"), "unknown location");
            }
        }

        /// <summary>
        /// Every label type of the register, with the Order each handler reads.
        /// </summary>
        [Fact]
        public void EveryRegisteredLabelTypeCanBeAskedAndPrinted()
        {
            const string inventory = "WIDGET-100!~!Q5!~!LMain:A-01-01!~!UEach";
            var orders = new Dictionary<string, string>
            {
                { "InventoryLabelNO", "WIDGET-100" }, { "InventoryLabelWO", inventory }, { "PalletPickLabel", inventory },
                { "LocationLabel", "Main:A-01-01" },
                { "ReceiveLabel", "PO1001" }, { "ReceiveCartonLabel", "PO1001" }, { "ReceivePalletLabel", "PO1001" },
                { "ImportcostLabelLPN", "PO1001" }, { "ImportcostLabelSPN", "PO1001" },
                { "DispatchLabelNO", "SO5001" }, { "DispatchInnerLabel", "SO5001" }, { "DispatchOuterLabel", "SO5001" },
                { "DispatchPalletLabel", "SO5001" }, { "DispatchCartonLabel", "SO5001" }, { "DispatchShippingLabel", "SO5001" },
                { "ConsolidationLabel", "SO5001;SO5002" },
            };
            using (var erp = new Erp())
            {
                var token = Session(erp);
                foreach (var o in orders)
                {
                    var p = "Event=" + o.Key + ";Order=" + o.Value + ";";
                    Ok(Call("CanPrintLabels", token, p), "CanPrint " + o.Key);
                    var before = printer.Count;
                    Assert.Equal("OK:", Call("PrintLabel2", token, p));
                    var job = printer.JobsAfter(before).Single();
                    // Location and item labels carry their data; the SSCC types carry a computed SSCC,
                    // and the pallet pick label the quantity of its inventory record in the carton code.
                    var expect = o.Key == "LocationLabel" ? "<Bin>A-01-01</Bin>" : o.Key.StartsWith("Inventory") ? "<ItemCode>WIDGET-100</ItemCode>"
                        : o.Key == "PalletPickLabel" ? "(37)5</Carton_BarcodeText>" : null;
                    Assert.True(expect != null ? job.Contains(expect) : Regex.IsMatch(job, "<SSCC>\\d{18}</SSCC>"), o.Key + ": " + job);
                }
            }
        }

        [Fact]
        public void UnknownEventIsAnError()
        {
            using (var erp = new Erp())
            {
                var token = Session(erp);
                var r = Call("PrintLabel2", token, "Event=NoSuchLabel;Order=X;");
                Assert.True(r.StartsWith("ERR:") && r.Contains("NoSuchLabel"), r);
            }
        }

        [Fact]
        public void EventWithoutTemplateIsAnError()
        {
            using (var erp = new Erp())
            {
                var token = Session(erp);
                printer.WithoutTemplates(() =>
                {
                    Assert.Equal("ERR:No label templates defined.", Call("CanPrintLabels", token, "Event=LocationLabel;Order=Main:A-01-01;"));
                    Assert.Equal("ERR:No available label templates defined.", Call("PrintLabel2", token, "Event=LocationLabel;Order=Main:A-01-01;"));
                });
            }
        }

        [Fact]
        public void PrintServiceDownIsReported()
        {
            using (var erp = new Erp())
            {
                var token = Session(erp, "PrintServerAddress=http://127.0.0.1:" + PrintStandIn.FreePort() + "/PrintService\n");
                Assert.Equal("ERR:Couldn't locate print service. Make sure the service is running.",
                    Call("PrintLabel2", token, "Event=LocationLabel;Order=Main:A-01-01;"));
            }
        }
    }
}
