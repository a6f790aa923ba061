/*
 * Drives the service's HTTP API end to end through the shared WebHost instance, against a fresh
 * Firebird database for each test. Each test writes that database's settings to the host and
 * registers a scanner session to get a token. It then posts form or multipart bodies to
 * /Api/<action> and checks the status, headers and body text, sometimes reading the result back
 * from the ERP tables. The Erp object is disposed when its using block ends, so each test sees
 * only its own rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DrateVex.Model;
using OpenNETCF.ORM;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// The HTTP API (/Api/&lt;Action&gt;, token in the al-token header) through the hosted program.
    /// </summary>
    public class ApiTests
    {
        /// <summary>
        /// Sends a form-urlencoded POST. The al-token header is added only when token is not null,
        /// so passing null acts like a scanner with no session.
        /// </summary>
        static WebHost.Response Post(string action, string token, string form)
        {
            var headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
            if (token != null) headers["al-token"] = token;
            return WebHost.Instance.Send("POST", "/Api/" + action, "", Encoding.UTF8.GetBytes(form), headers);
        }

        [Fact]
        public void GetDateAndFindItemAnswerAsTheService()
        {
            using (var erp = new Erp())
            {
                var web = WebHost.Instance;
                // Settings go to the host before the session is registered, so the requests below
                // reach this test's database.
                web.WriteSettings(erp.Settings());
                var token = web.RegisterSession("SN12345678", "Alice Smith");

                // GetDate answers with a bare OLE Automation date number. The five-minute window
                // around now allows for the time between the call and the check.
                var date = web.Send("GET", "/Api/GetDate");
                Assert.Equal(200, date.Status);
                Assert.InRange(DateTime.FromOADate(double.Parse(date.Text)), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

                var item = Post("FindItem", token, "barcode=9300000000016");
                Assert.Equal(200, item.Status);
                Assert.StartsWith("text/html", item.Headers["Content-Type"]);
                // The item comes back as XML inside a text/html answer, found here by the barcode
                // sent in the form.
                Assert.Contains("<ItemCode>WIDGET-100</ItemCode>", item.Text);
            }
        }

        [Fact]
        public void GetDataStreamsThePackage()
        {
            using (var erp = new Erp())
            {
                var web = WebHost.Instance;
                web.WriteSettings(erp.Settings());
                var token = web.RegisterSession("SN12345678", "Alice Smith");

                var r = Post("GetData", token, "type=StocktakeDbStore&order=");
                Assert.Equal(200, r.Status);
                Assert.Equal("application/octet-stream", r.Headers["Content-Type"]);
                // CompressDataTransfer (on by default) zips the package.
                Assert.Equal("PK\u0003\u0004", Encoding.ASCII.GetString(r.Body, 0, 4));
            }
        }

        [Fact]
        public void UpdatePickingsBooksTheUploadedFile()
        {
            using (var erp = new Erp())
            {
                var web = WebHost.Instance;
                web.WriteSettings(erp.Settings());
                var token = web.RegisterSession("SN12345678", "Alice Smith");

                // GetTempFileName creates an empty file, which is deleted so that SQLiteDataStore
                // builds a new database at that path. The bytes are read after the store is
                // disposed, and then the file is removed again.
                var file = Path.GetTempFileName();
                File.Delete(file);
                using (var store = new SQLiteDataStore(file))
                {
                    store.AddType(typeof(StocktakePickLines));
                    store.CreateOrUpdateStore();
                    store.Insert(new StocktakePickLines { ItemCode = "WIDGET-100", ItemUnit = "Each", Warehouse = "Main", Location = "A-01-01", Qty = 7 });
                }
                var data = File.ReadAllBytes(file);
                File.Delete(file);

                // The multipart body is built by hand. Each form field is a part opened by
                // --boundary, the file part carries the SQLite bytes as they are, and the CRLF
                // before the closing --boundary-- ends those bytes.
                const string b = "----dratevex-test";
                var body = new MemoryStream();
                Action<string> w = s => { var x = Encoding.UTF8.GetBytes(s); body.Write(x, 0, x.Length); };
                foreach (var f in new[] { new[] { "type", "StocktakePickStore" }, new[] { "order", "6001" }, new[] { "param11", "" }, new[] { "param22", "" } })
                    w("--" + b + "\r\nContent-Disposition: form-data; name=\"" + f[0] + "\"\r\n\r\n" + f[1] + "\r\n");
                w("--" + b + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"picks.db\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(data, 0, data.Length);
                w("\r\n--" + b + "--\r\n");

                var r = web.Send("POST", "/Api/UpdatePickings", "", body.ToArray(), new Dictionary<string, string>
                {
                    { "Content-Type", "multipart/form-data; boundary=" + b }, { "al-token", token }
                });
                Assert.Equal("OK", r.Text);
                // The uploaded line's Qty of 7 must land as COUNTQTY on count 6001 for the same
                // item, which matches the order field sent in the form.
                Assert.Equal(7.0, Convert.ToDouble(erp.Scalar("select COUNTQTY from INVENTORYCOUNTLINES where COUNTNO = 6001 and ITEMCODE = @p0", "WIDGET-100")));
            }
        }

        [Fact]
        public void ActionsWithoutSessionAreRefused()
        {
            using (var erp = new Erp())
            {
                WebHost.Instance.WriteSettings(erp.Settings());
                // Each action is paired with a minimal form body. Without a token, every one must
                // answer with status 200 and the text ERROR:LOGIN_REQUIRED, not with an HTTP error
                // code.
                var calls = new Dictionary<string, string>
                {
                    { "FindItem", "barcode=X" },
                    { "ValidBarcode", "barcode=X" },
                    { "AcquireLock", "ordertype=SO&order=1&category=A" },
                    { "IsLocked", "ordertype=SO&order=1&category=A" },
                    { "SetUser", "employee=Alice+Smith" },
                    { "GetData", "type=StocktakeDbStore&order=" },
                    { "UpdateOrderVolumetricInfo", "data=" },
                    { "PrintLabel", "labeltype=PALLET&quantity=1&fullorderid=" },
                    { "PrintLabel2", "parameters=Event%3DLocationLabel%3B" },
                    { "CanPrintLabels", "parameters=Event%3DLocationLabel%3B" },
                };
                foreach (var c in calls)
                {
                    var r = Post(c.Key, null, c.Value);
                    Assert.True(r.Status == 200 && r.Text == "ERROR:LOGIN_REQUIRED", c.Key + ": " + r.Status + " " + r.Text);
                }
                // Login takes no token; with no licence units it refuses the device.
                var login = Post("Login", null, "parameters=" + Uri.EscapeDataString("SERIALNO=SN12345678;APPNAME=Scanner;VERSION=" + typeof(DrateVexWS).Assembly.GetName().Version + ";HWMODEL=TEST;"));
                Assert.True(login.Text == "ERROR:Exceeded number of licences!", login.Status + " " + login.Text);
            }
        }
    }
}
