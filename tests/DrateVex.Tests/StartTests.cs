using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// The program started the way its users start it (host/start.sh: Firebird with the sample
    /// database, the print server stand-in, nginx and fastcgi-mono-server4 on 127.0.0.1:8080).
    /// </summary>
    public class StartTests
    {
        const string Url = "http://127.0.0.1:8080";

        static void Bash(string script)
        {
            var p = Process.Start(new ProcessStartInfo("bash", script) { WorkingDirectory = Erp.Root, UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void StartedProgramServesPagesAndTheService()
        {
            bool running;
            try { new WebClient().DownloadString(Url + "/DrateVex.asmx/GetDate"); running = true; }
            catch (WebException) { running = false; }
            Bash("host/start.sh");
            try
            {
                var web = new WebClient();
                Assert.Contains("<double", web.DownloadString(Url + "/DrateVex.asmx/GetDate"));
                var start = web.DownloadString(Url + "/");
                Assert.Contains("DrateVex", start);
                Assert.Contains("2.2.4.14", start);
                Assert.Contains("2.2.4.14", web.DownloadString(Url + "/Home/Index"));

                web.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                web.Headers["SOAPAction"] = "\"http://warehouse.example/webservices/Login\"";
                var login = web.UploadString(Url + "/DrateVex.asmx", "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<Login xmlns=\"http://warehouse.example/webservices\"><parameters>SERIALNO=12345678;APPNAME=Scanner;VERSION=2.2.0.0;HWMODEL=X</parameters></Login></soap:Body></soap:Envelope>");
                Assert.Contains("Exceeded number of licences!", login);
            }
            finally
            {
                if (!running)
                    Bash("host/stop.sh");
            }
        }
    }
}
