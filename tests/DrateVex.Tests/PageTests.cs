/*
 * Fetches the WebForms pages through Browser and checks the text of named labels and of the
 * settings, log, registration and units pages. Pages behind sign-in use Browser.SignedIn with a
 * fresh Erp database. The units test writes .client files into the host's settings folder and
 * checks that they are listed. It then deletes one through its button and removes both files in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// The WebForms pages under Web/ through the hosted program (Browser is in
    /// AdminSiteTests.cs). Info, LogView, Registration1 and Units need a signed-in user.
    /// </summary>
    public class PageTests
    {
        /// <summary>
        /// Returns the HTML-decoded text of the span with that id, up to its first tag. For
        /// &lt;span id="lblExpired"&gt;No&lt;/span&gt; it gives No. When no such span exists, the
        /// empty group value gives an empty string.
        /// </summary>
        static string Label(string html, string id)
        {
            return System.Net.WebUtility.HtmlDecode(Regex.Match(html, "<span id=\"" + id + "\"[^>]*>([^<]*)</span>").Groups[1].Value);
        }

        [Fact]
        public void StartShowsTheProduct()
        {
            var page = new Browser().Get("/Web/Start.aspx").Text;
            Assert.Equal("DrateVex", Label(page, "lblProduct"));
            Assert.Equal("Version " + Config.AppInfo.Version, Label(page, "lblVersion"));
            Assert.Matches(@"^Updated \d{4}-\d\d-\d\d \d\d:\d\d$", Label(page, "lblUpdated"));
            Assert.Equal("DrateVex", Label(page, "lblCompany"));
            Assert.Equal("Copyright © DrateVex", Label(page, "lblCopyright"));
        }

        [Fact]
        public void InfoShowsSettingsAndDatabase()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                // Settings are rewritten after sign-in with an extra line, so the page must show
                // this exact text. The database path is taken back out of the connection string
                // for the comparison.
                WebHost.Instance.WriteSettings(erp.Settings("PalletMatchPattern=^PL[0-9]{6}$\n"));
                var page = b.Get("/Web/Info.aspx").Text;
                Assert.Contains("[APPLICATION]", page);
                Assert.Contains("PalletMatchPattern=^PL[0-9]{6}$", page);
                Assert.Matches(@"\[DATABASE_INFO\]\s+DB_DATASOURCE=127.0.0.1", page);
                Assert.Contains("DB_DATABASE=" + Regex.Match(erp.ConnectionString, "Database=([^;]+)").Groups[1].Value, page);
            }
        }

        [Fact]
        public void LogViewShowsTheLog()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                // A new GUID in the token makes the log line unique to this call. The pattern
                // requires it inside the tbInfo textarea text, before any tag.
                var token = "unknown-" + Guid.NewGuid();
                WebHost.Instance.Soap("ValidBarcode", "token", token, "barcode", "X");
                Assert.Matches(@"<textarea[^>]*id=""tbInfo""[^>]*>[^<]*Invalid token requested: " + token, b.Get("/Web/LogView.aspx").Text);
            }
        }

        [Fact]
        public void Registration1ShowsTheStateAndRefusesAMadeUpKey()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                var page = b.Get("/Web/Registration1.aspx").Text;
                Assert.Equal("No", Label(page, "lblExpired"));
                Assert.Matches("^[0-9A-F-]+$", Label(page, "lblFP"));
                Assert.Equal("", Label(page, "lblError"));

                // A made-up key must be refused with the alert script and must leave the expiry
                // state unchanged.
                var r = b.Submit("/Web/Registration1.aspx", "RegistratioName", "Someone", "RegistrationCode", "ABCD-1234-EFGH-5678", "Register", "Register");
                Assert.Contains("<script>alert('Invalid Code!');</script>", r.Text);
                Assert.Equal("No", Label(r.Text, "lblExpired"));
            }
        }

        [Fact]
        public void UnitsListsClientsAndDeletesOne()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                // Random serials keep these files apart from any other client files in the
                // settings folder.
                var serials = new[] { "T" + Guid.NewGuid().ToString("N").Substring(0, 10), "T" + Guid.NewGuid().ToString("N").Substring(0, 10) };
                var folder = WebHost.Instance.SettingsFolder;
                foreach (var s in serials)
                    File.WriteAllText(folder + s + ".client", "[default]\nSerial=" + s + "\nApplication=Scanner\nVersion=1.0\nModel=TC52\nLastLoggedIn=45000.5\nUser=Alice Smith\nUserLoggedIn=45000.5\nLastAction=GetData\n");
                try
                {
                    var page = b.Get("/Web/Units.aspx").Text;
                    foreach (var s in serials)
                        Assert.Matches(">" + s + "</span></b>\\s*Scanner 1.0,\\s*model TC52, logged in [^;]+;\\s*user Alice Smith since [^;]+;\\s*last action: GetData", page);

                    // Finds the name of the first input after the first serial's span. The
                    // negative lookahead stops at that input, and Singleline lets the match cross
                    // line breaks.
                    var button = Regex.Match(page, ">" + serials[0] + "</span>(?:(?!<input).)*<input[^>]*name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;
                    var r = b.Submit("/Web/Units.aspx", button, "Delete");
                    Assert.Equal(302, r.Status);
                    Assert.False(File.Exists(folder + serials[0] + ".client"));
                    Assert.True(File.Exists(folder + serials[1] + ".client"));
                    page = b.Get("/Web/Units.aspx").Text;
                    Assert.DoesNotContain(serials[0], page);
                    Assert.Contains(serials[1], page);
                }
                finally
                {
                    // File.Delete does not throw for a missing file, so this also works after the
                    // page has deleted the first one.
                    foreach (var s in serials) File.Delete(folder + s + ".client");
                }
            }
        }
    }
}
