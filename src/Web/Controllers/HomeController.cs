/*
 * Serves an MVC site's about page, a diagnostics report, a log viewer and a product registration
 * form. Index fills ViewBag with assembly metadata, read through a generic attribute helper, plus
 * fixed contact fields. Info and Log require an authenticated user. Info builds a text report from
 * a copy of the program settings, with some fields blanked and registration and plugin details
 * added; Log returns the whole log file as text. Register shows the registration model on GET, and
 * on a valid POST passes the name and key to RegistrationInfo.Register before rebuilding the
 * model.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Registration;
using DrateVex.Web.ViewModel;

namespace DrateVex.Web.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Looks up one attribute of type T on the assembly that contains this controller and hands
        /// it to the selector, so each caller picks which string property to show. When the
        /// attribute is absent the selector receives null; the Configuration selector in Index
        /// guards with ?. and yields null then.
        /// </summary>
        private string GetCallingAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            if (asm == null)
                return string.Empty;

            var attribute = (T)Attribute.GetCustomAttribute(asm, typeof(T));
            return value(attribute);
        }

        public ActionResult Index()
        {
            ViewBag.Company = GetCallingAssemblyAttribute<AssemblyCompanyAttribute>(a => a.Company);
            ViewBag.Product = GetCallingAssemblyAttribute<AssemblyProductAttribute>(a => a.Product);
            ViewBag.Copyright = GetCallingAssemblyAttribute<AssemblyCopyrightAttribute>(a => a.Copyright);
            ViewBag.Trademark = GetCallingAssemblyAttribute<AssemblyTrademarkAttribute>(a => a.Trademark);
            ViewBag.Description = GetCallingAssemblyAttribute<AssemblyDescriptionAttribute>(a => a.Description);
            ViewBag.Configuration = GetCallingAssemblyAttribute<AssemblyConfigurationAttribute>(a => a?.Configuration);
            ViewBag.Version = GetCallingAssemblyAttribute<AssemblyFileVersionAttribute>(a => a.Version);
            ViewBag.Address1 = "1 Example Street";
            ViewBag.City = "Sampleton";
            ViewBag.Postcode = "0000";
            ViewBag.State = "VIC";
            ViewBag.Country = "Australia";
            ViewBag.Email = "support@vendor.example";
            ViewBag.Web = "www.vendor.example";
            ViewBag.Phone = "+00 0 0000 0000";

            return View();
        }

        [Authorize]
        public ActionResult Info()
        {
            try
            {
                var sb = new StringBuilder();

                // Round-trips the shared settings through their string form so that ps is a
                // separate object, whose fields can be overwritten for this report without
                // assigning to ProgramSettings.Instance.
                ProgramSettings ps = new ProgramSettings();             
                ps.LoadFromString(ProgramSettings.Instance.SaveToString());
                RegistrationInfo ri = new RegistrationInfo();
                // plugin may be null; both the SupportedModules field and the PLUGIN_INFO section
                // have text for that case.
                IPlugin plugin = PluginHelper.LoadPlugin(new HostInfo());

                ps.SupportedModules = plugin == null ? "n/a" : plugin.SupportedModules.ToString();
                // Token and every connection-string field are emptied so they are not written into
                // the report text.
                ps.Token = "";
                ps.RegisteredUnits = ri.Units;
                ps.RegistrationIsDemo = ri.IsDemo;
                ps.RegistrationExpired = ri.Expired;
                ps.RegisteredTo = ri.Name;
                ps.RegistrationModules = ri.Modules.ToString();
                ps.RegistrationDaysLeft = ri.DaysLeft;
                ps.ConnectionString = "";
                ps.ConnectionString2 = "";
                ps.ConnectionString_UserName = "";
                ps.ConnectionString_Password = "";
                ps.ServiceVersion = AppInfo.Version;
                ps.Database = "n/a";
                ps.Company = ProgramSettings.Instance.Company;
                // Stored as an OLE Automation date: a double counting days from the OLE epoch,
                // with the time of day as the fraction, so six in the evening adds .75.
                ps.ServerDateTime = DateTime.UtcNow.ToOADate();
                sb.AppendLine(ps.SaveToString());

                sb.AppendLine("[PLUGIN_INFO]");
                // Each extra-info line ends with a bare "\n" rather than the environment newline
                // that AppendLine uses.
                if (plugin == null)
                    sb.Append("No plugin found!");
                else
                    foreach(string s in plugin.ExtraInfo)
                        sb.AppendFormat("{0}\n", s);

                // The cast to object selects View(object model); a bare string would pick the
                // overload that treats it as a view name.
                return View((object)sb.ToString());
            }
                
            catch(Exception ex)
            {
                // Any failure while building the report, plugin loading included, renders the
                // exception message in place of the report.
                return View((object)ex.Message);
            }
        }

        [Authorize]
        public ActionResult Log()
        {
            // Built by plain concatenation, so SettingsFolder must end with a directory separator
            // for the path to fall inside it.
            string log = AppInfo.SettingsFolder + "DrateVex.log";

            if (!System.IO.File.Exists(log))
            {
                ViewBag.ErrorMessage = "No log file!";
                return View((object)"");
            }

            try
            {
                // FileShare.ReadWrite lets the file open while another process still holds it open
                // for writing.
                FileStream fs = System.IO.File.Open(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (fs == null)
                {
                    ViewBag.ErrorMessage = "Unable to read log file!";
                    return View((object)"");
                }

                StreamReader sr = new StreamReader(fs);
                string str = sr.ReadToEnd();
                fs.Close();
                sr.Close();
                fs.Dispose();

                return View((object)str);
            }

            catch (Exception err)
            {
                // The error text goes to ViewBag, and execution falls through to the empty model
                // below.
                ViewBag.ErrorMessage = "Unable to read log file!\nErr:" + err.Message;
            }

            return View((object)"");
        }

        [HttpGet]
        public ActionResult Register()
        {
            try
            {
                // If Populate throws, the view still renders, with an empty model and the error
                // text.
                return View(RegistrationViewModel.Populate());
            }

            catch (Exception err)
            {
                ViewBag.ErrorMessage = err.Message;
                return View(new RegistrationViewModel());
            }
        }

        /// <summary>
        /// Posts that lack the matching anti-forgery token are rejected before this action runs.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult Register(RegistrationViewModel rum)
        {
            try
            {
                if(ModelState.IsValid)
                {
                    // An invalid ModelState skips registration and sets neither message.
                    if (RegistrationInfo.Register(rum.Name, rum.Key))
                    {
                        ViewBag.Message = "Registration accepted successfully. Thank you.";
                        rum.Name = rum.Key = "";
                    }
                    else
                        ViewBag.ErrorMessage = "Failed to register; Invalid name/code combination!";
                }
                
                // The model is rebuilt by Populate in every path instead of returning the posted
                // model.
                return View(RegistrationViewModel.Populate());
            }

            catch (Exception err)
            {
                ViewBag.ErrorMessage = err.Message;
                return View(new RegistrationViewModel());
            }
        }
    }
}
