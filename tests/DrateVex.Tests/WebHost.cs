/*
 * Hosts the web program in its own ASP.NET application domain, made by ApplicationHost from a temp
 * copy of the source tree. WebHost is a MarshalByRefObject, so tests hold a proxy and each call
 * runs inside the hosted domain, where Config and HttpRuntime belong to the web program. Soap
 * builds a SOAP envelope and passes it to Send. Send feeds a Request through HttpRuntime and waits
 * for its EndOfRequest before returning the captured status, headers and body. WriteSettings and
 * RegisterSession change settings and sessions directly, without going through any request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace DrateVex.Tests
{
    /// <summary>
    /// The program hosted by ASP.NET in this process (Global.asax, Web.config, routes, the SOAP
    /// service, MVC and the pages), from a copy of the web root with its own App_Data. Requests go
    /// through HttpRuntime as a web server sends them.
    /// </summary>
    public class WebHost : MarshalByRefObject
    {
        /// <summary>
        /// Proxy to the host, created on first use and then kept for the rest of the run.
        /// </summary>
        static WebHost instance;
        /// <summary>
        /// Counter that moves the settings file's time stamp forward on every write.
        /// </summary>
        static int settingsVersion;

        /// <summary>
        /// The one program hosted for the whole test run.
        /// </summary>
        public static WebHost Instance
        {
            get { return instance ?? (instance = Start()); }
        }

        static WebHost Start()
        {
            // Each run gets its own temp web root, so its App_Data starts empty.
            var root = Path.Combine(Path.GetTempPath(), "dratevex-web-" + Guid.NewGuid().ToString("N"));
            var src = Path.Combine(Erp.Root, "src");
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                var rel = file.Substring(src.Length + 1);
                // Skips paths starting with "obj" or "App_Data", and all .cs sources; everything
                // else, bin included, is copied.
                if (rel.StartsWith("obj") || rel.StartsWith("App_Data") || rel.EndsWith(".cs")) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, rel)));
                File.Copy(file, Path.Combine(root, rel));
            }
            // The test assembly goes into bin so the new domain can load WebHost, the type it is
            // created from.
            File.Copy(typeof(WebHost).Assembly.Location, Path.Combine(root, "bin", "DrateVex.Tests.dll"));
            // Returns a proxy; the Root assignment below runs in the hosted domain.
            var host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", root);
            host.Root = root;
            return host;
        }

        public string Root { get; set; }

        /// <summary>
        /// A null lease keeps the proxy from expiring during a long test run.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// Replaces the settings INI; the service reloads it when its time stamp changes.
        /// </summary>
        public void WriteSettings(string ini)
        {
            File.WriteAllText(Config.AppInfo.ConfigFileName, ini);
            // Each write gets a stamp one minute later than the last, from a fixed base. The stamp
            // changes even when two writes land within one clock tick, so the service always
            // reloads.
            File.SetLastWriteTimeUtc(Config.AppInfo.ConfigFileName, new DateTime(2000, 1, 1).AddMinutes(++settingsVersion));
        }

        public string SettingsFolder { get { return Config.AppInfo.SettingsFolder; } }

        /// <summary>
        /// An object made in the hosted program (for rules that no page reaches).
        /// </summary>
        public object Create(Type type) { return Activator.CreateInstance(type); }

        /// <summary>
        /// Calls a web method of the SOAP service with a SOAP 1.1 request. Arguments are name and
        /// value pairs; byte[] values go as base64. Returns the result element's text.
        /// </summary>
        public string Soap(string method, params object[] args)
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method + " xmlns=\"" + Ns + "\">");
            // Arguments come in name and value pairs, so the loop steps by two. Names are written
            // as they stand.
            for (var i = 0; i < args.Length; i += 2)
            {
                // byte[] values go as base64; everything else is converted to text and
                // XML-escaped. For example "quantity", 2 becomes <quantity>2</quantity>.
                var value = args[i + 1] is byte[] ? Convert.ToBase64String((byte[])args[i + 1]) : System.Security.SecurityElement.Escape(Convert.ToString(args[i + 1]));
                sb.Append("<" + args[i] + ">" + value + "</" + args[i] + ">");
            }
            sb.Append("</" + method + "></soap:Body></soap:Envelope>");
            // The quoted SOAPAction of namespace/method is how the service picks the web method.
            var r = Send("POST", "/DrateVex.asmx", "", Encoding.UTF8.GetBytes(sb.ToString()), new Dictionary<string, string>
            {
                { "Content-Type", "text/xml; charset=utf-8" }, { "SOAPAction", "\"" + Ns + "/" + method + "\"" }
            });
            var doc = System.Xml.Linq.XDocument.Parse(r.Text);
            // The answer sits in <methodResult> in the service namespace.
            var result = doc.Descendants(System.Xml.Linq.XName.Get(method + "Result", Ns)).FirstOrDefault();
            // A fault or error page has no result element, so the exception carries the HTTP
            // status and the body.
            if (result == null)
                throw new Exception("HTTP " + r.Status + ": " + r.Text);
            return result.Value;
        }

        /// <summary>
        /// Must equal the namespace the service declares, or requests and results won't match.
        /// </summary>
        const string Ns = "http://warehouse.example/webservices";

        /// <summary>
        /// One request; returns the status code, the response headers and body as text.
        /// </summary>
        public Response Send(string verb, string path, string query = "", byte[] body = null, IDictionary<string, string> headers = null)
        {
            // The response body is collected in memory.
            var output = new MemoryStream();
            var wr = new Request(path, query ?? "", output, verb, body, headers ?? new Dictionary<string, string>());
            HttpRuntime.ProcessRequest(wr);
            // ProcessRequest can finish asynchronously, so this waits for EndOfRequest, up to five
            // minutes. After that it returns whatever was written.
            wr.Done.WaitOne(TimeSpan.FromMinutes(5));
            // Response is serializable, so it crosses the domain boundary as a copy.
            return new Response { Status = wr.Status, Headers = wr.ResponseHeaders, Body = output.ToArray() };
        }

        /// <summary>
        /// A scanner session registered for a new token, the way Login does once the licence check
        /// has passed.
        /// </summary>
        public string RegisterSession(string serial, string user)
        {
            // A throwaway context, used only to build a session object outside any request.
            var context = new HttpContext(new SimpleWorkerRequest("DrateVex.asmx", "", new StringWriter()));
            var token = Guid.NewGuid().ToString();
            // The token doubles as the session id: 20-minute timeout, in-process, new and
            // writable.
            var container = new HttpSessionStateContainer(token, new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(context, container);
            var s = context.Session;
            // The keys the service reads from a logged-in session. LOGINUSER is set only when a
            // user is given.
            s["SERIALNO"] = serial; s["APPNAME"] = "Scanner"; s["VERSION"] = Config.AppInfo.Version; s["HWMODEL"] = "TEST"; s["OURSESSIONID"] = token;
            if (user != null) s["LOGINUSER"] = user;
            // Application state is shared by the whole hosted program, so later requests find this
            // session under its token.
            context.Application.Set(token, s);
            return token;
        }

        [Serializable]
        public class Response
        {
            public int Status;
            public Dictionary<string, string> Headers;
            public byte[] Body;
            public string Text { get { return Encoding.UTF8.GetString(Body); } }
        }

        /// <summary>
        /// Worker request that passes in the verb, body and headers and catches the status, headers
        /// and output instead of writing to a socket.
        /// </summary>
        class Request : SimpleWorkerRequest
        {
            readonly string verb;
            readonly byte[] body;
            readonly IDictionary<string, string> headers;
            readonly Stream output;
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
            /// <summary>
            /// Stays 200 unless the runtime calls SendStatus.
            /// </summary>
            public int Status = 200;
            public readonly Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>();

            readonly string path, rawPath;

            public Request(string page, string query, Stream output, string verb, byte[] body, IDictionary<string, string> headers)
                : base(page.TrimStart('/'), query, new StringWriter())
            {
                // rawPath keeps any escapes for GetRawUrl, while path is unescaped for mapping to
                // files. "/a%20b.aspx" maps to "/a b.aspx".
                rawPath = "/" + page.TrimStart('/');
                path = Uri.UnescapeDataString(rawPath);
                this.output = output;
                this.verb = verb;
                this.body = body;
                this.headers = headers;
            }

            // The whole path is the file path, as a web server passes it (no path info).
            public override string GetFilePath() { return path; }
            public override string GetUriPath() { return path; }
            public override string GetPathInfo() { return ""; }
            public override string GetRawUrl() { return rawPath + (GetQueryString() == "" ? "" : "?" + GetQueryString()); }
            /// <summary>
            /// Maps the request to the physical file under the copied web root.
            /// </summary>
            public override string GetFilePathTranslated() { return Path.Combine(GetAppPathTranslated(), path.TrimStart('/')); }

            public override string GetHttpVerbName() { return verb; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The whole body is given up front, so the runtime reads it from memory.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int GetPreloadedEntityBodyLength() { return body == null ? 0 : body.Length; }
            public override string GetKnownRequestHeader(int index)
            {
                var name = GetKnownRequestHeaderName(index);
                // Content-Length is computed from the body, whatever the caller's headers say.
                if (index == HeaderContentLength && body != null) return body.Length.ToString();
                string value;
                return headers.TryGetValue(name, out value) ? value : null;
            }
            public override string[][] GetUnknownRequestHeaders()
            {
                // Headers outside the known list, such as SOAPAction, go through here.
                return headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
            }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
            public override void SendUnknownResponseHeader(string name, string value)
            {
                string before;
                // A header sent more than once, such as Set-Cookie, keeps each value, joined with
                // a newline.
                ResponseHeaders[name] = ResponseHeaders.TryGetValue(name, out before) ? before + "\n" + value : value;
            }
            public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }
            /// <summary>
            /// Wakes Send, which is waiting on Done.
            /// </summary>
            public override void EndOfRequest() { Done.Set(); }
        }
    }
}
