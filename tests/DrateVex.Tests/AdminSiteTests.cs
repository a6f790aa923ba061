/*
 * Drives the hosted program end to end through WebHost.Instance. Browser sends requests, keeps the
 * cookies each response sets, reads forms out of the returned HTML and posts them back, so every
 * test signs in through the real Login page. Most tests open an Erp, hand its settings to the host
 * through Browser.SignedIn, then check both the rendered pages and the SQLite stores in the host's
 * settings folder, which Scalar reads directly. Operators is created inside the host to call the
 * data layer there. Tests that change shared operator data undo it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// A browser for the hosted program: keeps cookies, reads forms and posts them back.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// The program set to the ERP database and a browser signed in as Admin.
        /// </summary>
        public static Browser SignedIn(Erp erp)
        {
            // The settings go to the shared host before signing in, so the login and every later
            // page run against this ERP's database. The test stops here if no forms ticket comes
            // back.
            WebHost.Instance.WriteSettings(erp.Settings());
            var b = new Browser();
            Assert.True(b.SignIn());
            return b;
        }

        /// <summary>
        /// Cookie name to value; a later Set-Cookie for the same name overwrites it. A cleared
        /// cookie stays with value "", which HasTicket treats as absent.
        /// </summary>
        readonly Dictionary<string, string> cookies = new Dictionary<string, string>();
        /// <summary>
        /// The latest response; each Send replaces it, and SignIn reads the submit button from it
        /// right after its Get.
        /// </summary>
        public WebHost.Response Last;

        public WebHost.Response Get(string path, string query = "")
        {
            return Send("GET", path, query, null, null);
        }

        public WebHost.Response Post(string path, IEnumerable<KeyValuePair<string, string>> fields)
        {
            // WebUtility.UrlEncode writes a space as '+', which form parsing reads back as a
            // space: the pair ("Id", "Bob Jones") goes as "Id=Bob+Jones".
            var body = string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)));
            return Send("POST", path, "", Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded");
        }

        public WebHost.Response Send(string verb, string path, string query, byte[] body, string contentType)
        {
            var headers = new Dictionary<string, string>();
            // Every stored cookie goes with every request as "a=1; b=2". Path, domain and expiry
            // are not tracked.
            if (cookies.Count > 0) headers["Cookie"] = string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value));
            if (contentType != null) headers["Content-Type"] = contentType;
            Last = WebHost.Instance.Send(verb, path, query, body, headers);
            string set;
            // Several cookies are expected in one Set-Cookie value, one per '\n'. Only the leading
            // name=value of each line is kept, and attributes after the first ';' are dropped.
            if (Last.Headers.TryGetValue("Set-Cookie", out set))
                foreach (var c in set.Split('\n'))
                {
                    var m = Regex.Match(c, "^([^=]+)=([^;]*)");
                    cookies[m.Groups[1].Value] = m.Groups[2].Value;
                }
            return Last;
        }

        /// <summary>
        /// Posts one file as the multipart field "file", after the fields of the page given as form
        /// (its anti-forgery token).
        /// </summary>
        public WebHost.Response PostFile(string path, string fileName, string content, string form = null)
        {
            // With a form page, that page is fetched first, through Send, so its cookies are kept.
            // Each of its fields becomes one part, written unencoded. The boundary is the fixed
            // "b0", so no field or file content may contain "--b0".
            var body = form == null ? "" : string.Concat(Fields(Get(form).Text).Select(f => "--b0\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n"));
            // The file part is always sent as text/csv and closes the body with "--b0--".
            body += "--b0\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: text/csv\r\n\r\n" + content + "\r\n--b0--\r\n";
            return Send("POST", path, "", Encoding.UTF8.GetBytes(body), "multipart/form-data; boundary=b0");
        }

        /// <summary>
        /// Gets a page and posts its form back with the given fields changed or added.
        /// </summary>
        public WebHost.Response Submit(string path, params string[] changes)
        {
            // The changes are name/value pairs, so an odd count makes changes[i + 1] throw. Each
            // change drops the field of that name, at most one since Fields keys are unique, and
            // appends the new value. Changed fields therefore go at the end of the body, posted to
            // the same path that was read.
            var fields = Fields(Get(path).Text).ToList();
            for (var i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(f => f.Key == changes[i]);
                fields.Add(new KeyValuePair<string, string>(changes[i], changes[i + 1]));
            }
            return Post(path, fields);
        }

        /// <summary>
        /// Holds the forms ticket (.ASPXAUTH; Mono names it .MONOAUTH).
        /// </summary>
        public bool HasTicket { get { return cookies.Any(c => c.Key.EndsWith("AUTH") && c.Value != ""); } }

        /// <summary>
        /// The named inputs of a page with their values (hidden fields included; no buttons or
        /// check boxes).
        /// </summary>
        public static Dictionary<string, string> Fields(string html)
        {
            // Only <input> tags are read, so select and textarea values are not posted unless
            // given as changes.
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "<input[^>]*>"))
            {
                var name = Attr(m.Value, "name");
                var type = Attr(m.Value, "type");
                // Attr gives "" for a missing attribute. Nameless inputs are skipped, while an
                // input without a type is kept. The first input of a name wins. Check boxes are
                // never sent, even when checked, which is why the tests pass "Inactive"
                // explicitly.
                if (name == "" || type == "submit" || type == "checkbox" || fields.ContainsKey(name)) continue;
                fields[name] = Attr(m.Value, "value");
            }
            return fields;
        }

        public static string Attr(string tag, string name)
        {
            // Takes the first name="..." in the tag, double quotes only, and HTML-decodes it:
            // value="a&amp;b" gives "a&b". A missing attribute gives "".
            return WebUtility.HtmlDecode(Regex.Match(tag, name + "=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>
        /// Signs in through the Login page's form; true when the forms ticket came back.
        /// </summary>
        public bool SignIn(string user = "Admin", string password = "Admin")
        {
            var f = Fields(Get("/Web/Login.aspx").Text);
            // The Login form's inputs are found by how their names end, whatever prefix the page
            // gives them. First throws if the page has no such field.
            f[f.Keys.First(k => k.EndsWith("UserName"))] = user;
            f[f.Keys.First(k => k.EndsWith("Password"))] = password;
            var button = Regex.Match(Last.Text, "<input[^>]*type=\"submit\"[^>]*>").Value;
            // The first submit button's name and value are added as a browser adds the clicked
            // button; without it the form posts but no login click is sent.
            f[Attr(button, "name")] = Attr(button, "value");
            Post("/Web/Login.aspx", f);
            // On a failed attempt no ticket comes back, and Last holds the login page again with
            // its error message.
            return HasTicket;
        }
    }

    /// <summary>
    /// The admin site (MVC) through the hosted program, signed in as the Admin user that
    /// IdentityConfig creates.
    /// </summary>
    public class AdminSiteTests
    {
        static object Scalar(string store, string sql, params object[] values)
        {
            // Reads a store file in the host's settings folder directly, not through the program.
            // It returns null both for no row, since ExecuteScalar gives null, and for an SQL
            // NULL. Integers come back as long, hence the 1L in the asserts.
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + WebHost.Instance.SettingsFolder + store))
            {
                c.Open();
                using (var cmd = new System.Data.SQLite.SQLiteCommand(sql, c))
                {
                    // Values bind by position as @p0, @p1 and so on, like the SQL in the calls.
                    for (var i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    var v = cmd.ExecuteScalar();
                    return v is DBNull ? null : v;
                }
            }
        }

        [Fact]
        public void SignInNeedsTheRightPassword()
        {
            // No Erp and a fresh Browser: it runs with whatever settings the host holds and starts
            // without cookies.
            var b = new Browser();
            var r = b.Get("/Home/Info");
            Assert.Equal(302, r.Status);
            Assert.StartsWith("/Web/Login.aspx?ReturnUrl=", r.Headers["Location"]);
            // Both the MVC pages and the Web Forms pages redirect an anonymous request to the
            // login page.
            Assert.StartsWith("/Web/Login.aspx?ReturnUrl=", b.Get("/Web/Units.aspx").Headers["Location"]);

            Assert.False(b.SignIn("Admin", "wrong"));
            Assert.Contains("Your login attempt was not successful", b.Last.Text);

            Assert.True(b.SignIn());
            // Last is the POST response from SignIn, which redirects to the MVC home page.
            Assert.Equal("/Home/Index", b.Last.Headers["Location"]);
            Assert.Contains("Signed in as Admin", b.Get("/Home/Info").Text);
        }

        [Fact]
        public void HomePagesShowAboutSettingsLogAndRegistration()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                var about = b.Get("/Home/Index").Text;
                Assert.Contains("<h2>DrateVex</h2>", about);
                Assert.Contains("Version " + Config.AppInfo.Version, about);

                var info = b.Get("/Home/Info").Text;
                Assert.Contains("[APPLICATION]", info);
                // The settings dump must blank the value: the ConnectionString line ends right
                // after '='.
                Assert.Contains("ConnectionString=\n", info);   // secrets blanked
                Assert.Matches(@"\[PLUGIN_INFO\]\s+DB_DATASOURCE=127.0.0.1", info);

                // A fresh token makes the log line unique to this run, so an older entry cannot
                // satisfy the check.
                var token = "unknown-" + Guid.NewGuid();
                WebHost.Instance.Soap("ValidBarcode", "token", token, "barcode", "X");
                Assert.Contains("Invalid token requested: " + token, b.Get("/Home/Log").Text);

                var reg = b.Get("/Home/Register").Text;
                Assert.Contains("<tr><th>Registered</th><td>No</td></tr>", reg);
                Assert.Matches("<tr><th>Finger print</th><td>[0-9A-F-]+</td></tr>", reg);
                // A made-up name/code pair must be refused, and the page must still show the
                // program as not registered.
                var refused = b.Submit("/Home/Register", "Name", "Someone", "Key", "ABCD-1234-EFGH-5678").Text;
                Assert.Contains("Failed to register; Invalid name/code combination!", refused);
                Assert.Contains("<tr><th>Registered</th><td>No</td></tr>", refused);
            }
        }

        [Fact]
        public void OperatorPinIsStoredHashedAndClearedWithClear()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                Assert.Contains("<td>Alice Smith</td>", b.Get("/Operator").Text);
                Assert.Equal(404, b.Get("/Operator/Edit/Nobody").Status);
                const string edit = "/Operator/Edit/Bob%20Jones";

                Assert.Equal(302, b.Submit(edit, "Pin", "1234").Status);
                // The stored value must equal Utility.Hash of the literal built from the id "Bob
                // Jones" and the PIN "1234". A change to how the program builds the hash input
                // breaks this line.
                Assert.Equal(Utility.Hash.Calculate("Bob Jones-12340723632617"), Scalar("operators.ds", "select PinHash from DeviceOperator where Id = @p0", "Bob Jones"));
                // The regex skips exactly five cells after the name before the Yes cell. Adding or
                // removing a column before it breaks the match.
                Assert.Matches(@"<td>Bob Jones</td>(\s*<td>[^<]*</td>){5}\s*<td>Yes</td>", b.Get("/Operator").Text);
                Assert.Contains("(set; leave empty to keep, CLEAR to remove)", b.Get(edit).Text);

                // "12a" fails validation, so the form comes back with 200 instead of a redirect,
                // and the PIN is still reported as set.
                var bad = b.Submit(edit, "Pin", "12a");
                Assert.Equal(200, bad.Status);
                Assert.Contains("The pin number must be between 4 and 20 digits", bad.Text);
                Assert.Contains("(set; leave empty to keep, CLEAR to remove)", bad.Text);
                Assert.Equal(302, b.Submit(edit, "Pin", "").Status);   // empty keeps the PIN
                Assert.NotEmpty((string)Scalar("operators.ds", "select PinHash from DeviceOperator where Id = @p0", "Bob Jones"));

                Assert.Equal(302, b.Submit(edit, "Pin", "CLEAR").Status);
                // CLEAR stores an empty string, not NULL: Scalar would turn NULL into null and
                // fail this Equal.
                Assert.Equal("", Scalar("operators.ds", "select PinHash from DeviceOperator where Id = @p0", "Bob Jones"));
                Assert.Contains("(not set)", b.Get(edit).Text);
            }
        }

        /// <summary>
        /// OperatorDataStore.GetAll in the hosted program.
        /// </summary>
        public class Operators : MarshalByRefObject
        {
            public string[] Get(bool includeInactive, string deviceGrouping)
            {
                return new Repository.OperatorDataStore().GetAll(includeInactive, deviceGrouping).Select(o => o.UserName).ToArray();
            }
        }

        [Fact]
        public void OperatorsAreFilteredByTheirGroupsAndActivity()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                var operators = (Operators)WebHost.Instance.Create(typeof(Operators));
                try
                {
                    b.Submit("/Operator/Edit/Alice%20Smith", "Grouping", "North;South");
                    b.Submit("/Operator/Edit/Bob%20Jones", "Grouping", "East");
                    // Groups are ';'-separated. Alice (North;South) shares South with "South;West"
                    // and is listed. Bob (East) shares nothing and is not. A null grouping lists
                    // both.
                    Assert.Equal(new[] { "Alice Smith" }, operators.Get(true, "South;West"));
                    Assert.Equal(new[] { "Alice Smith", "Bob Jones" }, operators.Get(true, null));

                    b.Submit("/Operator/Edit/Bob%20Jones", "Grouping", "", "Inactive", "true");
                    // Bob's grouping is cleared, so he matches any device grouping. He is also
                    // marked inactive, which includeInactive true still allows.
                    Assert.Equal(new[] { "Alice Smith", "Bob Jones" }, operators.Get(true, "South"));   // no group: every device
                    Assert.Equal(new[] { "Alice Smith" }, operators.Get(false, "South"));
                }
                finally
                {
                    // The operator store is in the host's settings folder, as Scalar reads it, and
                    // outlives this test's Erp. The groupings and Bob's activity are therefore put
                    // back even when an assert fails.
                    b.Submit("/Operator/Edit/Alice%20Smith", "Grouping", "");
                    b.Submit("/Operator/Edit/Bob%20Jones", "Grouping", "", "Inactive", "false");
                }
            }
        }

        [Fact]
        public void LocationEditIsSavedAndExported()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                var list = b.Get("/Location").Text;
                // Takes the first link in the Overflow / O-02 row. The tempered group stops at the
                // row's </tr>, so no link from a later row is taken.
                var edit = Regex.Match(list, @"<td>Overflow</td>\s*<td>O-02</td>(?:(?!</tr>).)*href=""([^""]+)""", RegexOptions.Singleline).Groups[1].Value;
                // The edit id is the Hash of "warehouse:location", here "Overflow:O-02".
                Assert.Equal("/Location/Edit/" + Utility.Hash.Calculate("Overflow:O-02"), edit);
                Assert.Equal(404, b.Get("/Location/Edit/unknown").Status);
                // A non-numeric Sequence fails model binding, and the message is shown
                // HTML-encoded. Nothing is saved, so the location still has no LocationMaster row.
                Assert.Contains("The value &#39;abc&#39; is not valid for Sequence Number.", b.Submit(edit, "Sequence", "abc").Text);
                Assert.Null(Scalar("locations.ds", "select 1 from LocationMaster where Location = 'Overflow:O-02'"));

                var r = b.Submit(edit, "Barcode", "LOC-O02", "FlagsArray", "1", "Sequence", "7", "PhysicalLocation", "Back wall", "Width", "1.5", "Height", "2", "Depth", "0.5");
                Assert.Equal(302, r.Status);
                // Ignore = 0 because Fields never sends check boxes. FlagsArray "1" is stored as
                // Flags 1, which the list shows as "User".
                Assert.Equal(1L, Scalar("locations.ds", "select count(*) from LocationMaster where Location = 'Overflow:O-02' and Barcode = 'LOC-O02' and Flags = 1 and Sequence = 7 and PhysicalLocation = 'Back wall' and Width = 1.5 and Height = 2 and Depth = 0.5 and Ignore = 0"));
                Assert.Matches(@"<td>O-02</td>\s*<td>LOC-O02</td>\s*<td>User</td>\s*<td>7</td>\s*<td>Back wall</td>\s*<td>W:1.5 H:2 D:0.5</td>", b.Get("/Location").Text);

                var csv = b.Get("/Location/Export");
                Assert.Equal("attachment; filename=locations.csv", csv.Headers["Content-Disposition"]);
                // Splitting on both line endings and dropping blanks makes the check independent
                // of the newline the export writes.
                var lines = csv.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal("Warehouse,Location,Barcode,Sequence,PhysicalLocation,Width,Height,Depth,Ignore,LocationFlags", lines[0]);
                // The export writes Ignore as False and the flags by name, not as the stored
                // numbers.
                Assert.Contains("Overflow,O-02,LOC-O02,7,Back wall,1.5,2,0.5,False,User", lines);
            }
        }

        [Fact]
        public void LocationImportSkipsUnknownRowsAndNeedsItsColumns()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                b.PostFile("/Location/Import", "locations.csv", "Warehouse,Location,Barcode\nOverflow,O-01,LOC-O01\n");
                // Without a form page, no anti-forgery token is posted, so the upload must change
                // nothing.
                Assert.Null(Scalar("locations.ds", "select 1 from LocationMaster where Barcode = 'LOC-O01'"));   // no form token

                b.PostFile("/Location/Import", "locations.csv", "Warehouse,Location,Barcode,Sequence\nOverflow,O-01,LOC-O01,3\nOverflow,NOWHERE,X,1\n", "/Location");
                // With the /Location form's fields, the upload is accepted and redirects. The
                // result message appears on the next GET of /Location.
                Assert.Equal(302, b.Last.Status);
                Assert.Contains("Imported 1 record(s). 1 record(s) is/are not in the list and could not be imported", b.Get("/Location").Text);
                Assert.Equal(1L, Scalar("locations.ds", "select count(*) from LocationMaster where Location = 'Overflow:O-01' and Barcode = 'LOC-O01' and Sequence = 3"));
                // The row whose location is not in the list is counted as skipped and gets no row.
                Assert.Null(Scalar("locations.ds", "select 1 from LocationMaster where Location like '%NOWHERE'"));

                b.PostFile("/Location/Import", "locations.csv", "Warehouse,Barcode\nOverflow,Y\n", "/Location");
                Assert.Contains("Required column(s) missing: Location", b.Get("/Location").Text);

                b.PostFile("/Location/Import", "empty.csv", "", "/Location");
                // An empty file is refused as an invalid request.
                Assert.Contains("Invalid request. Please select a valid file", b.Get("/Location").Text);
            }
        }

        [Fact]
        public void ZohoAuthenticateChangeOrganisationAndRevoke()
        {
            using (var erp = new Erp())
            {
                var b = Browser.SignedIn(erp);
                // A raw Post with only the client id and secret; the reply redirects to the grant
                // URL. With the stubbed Zoho manager, that URL leads straight back to
                // RedirectResponse with a code and state.
                var r = b.Post("/ZohoAuthentication/Authenticate", new Dictionary<string, string> { { "ClientId", "client-1" }, { "ClientSecret", "secret-1" } });
                var grant = new Uri(r.Headers["Location"]);
                Assert.Equal("/ZohoAuthentication/RedirectResponse", grant.AbsolutePath);
                // The query is passed without its leading '?', as Send expects. Following it
                // exchanges the code and redirects back to Authenticate.
                r = b.Get(grant.AbsolutePath, grant.Query.TrimStart('?'));
                Assert.Equal("/ZohoAuthentication/Authenticate", new Uri(r.Headers["Location"]).AbsolutePath);
                var page = b.Get("/ZohoAuthentication/Authenticate").Text;
                Assert.Contains("<tr><th>Authenticated</th><td>Yes</td></tr>", page);
                Assert.Contains("<tr><th>Organisation</th><td>Main Organisation</td></tr>", page);
                Assert.Contains("Access token is expiring in", page);
                Assert.Contains("value=\"client-1\"", page);
                // The "\r" is stripped so the expected text holds on either newline convention.
                Assert.Contains("Zoho client ID: client-1;\n    authenticated.", b.Get("/ZohoAuthentication/Status").Text.Replace("\r", ""));

                Assert.Contains("<option value=\"1002\">Second Organisation</option>", b.Get("/ZohoAuthentication/ChangeOrganisation").Text);
                // Switching organisation answers with JSON, and the Authenticate page then shows
                // the new name.
                Assert.Equal("{\"Success\":true}", b.Submit("/ZohoAuthentication/ChangeOrganisation", "Id", "1002").Text);
                Assert.Contains("<tr><th>Organisation</th><td>Second Organisation</td></tr>", b.Get("/ZohoAuthentication/Authenticate").Text);

                Assert.Equal("{\"Success\":true}", b.Submit("/ZohoAuthentication/Revoke").Text);
                Assert.Contains("not authenticated.", b.Get("/ZohoAuthentication/Status").Text);

                // A code with a state this session never issued is refused, and the refusal
                // appears on the next Authenticate page.
                r = b.Get("/ZohoAuthentication/RedirectResponse", "code=forged&state=unknown");
                Assert.Contains("The authorization request state is not recognised.", b.Get("/ZohoAuthentication/Authenticate").Text);
            }
        }
    }
}
