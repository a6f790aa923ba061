/*
 * Registration state for display, with Name and Key as required inputs. Populate reads a new
 * RegistrationInfo and turns its flags into display text. Registed is "No" when expired or in demo
 * mode, and Daysleft shows a marker once expired. RegisteredTo shows a demo marker instead of the
 * name.
 */
using DrateVex.Registration;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Net;
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class RegistrationViewModel
    {

        public string Registed { get; set; }
        public string RegistrtionCode { get; set; }
        public bool IsDemo { get; set; }
        public string Daysleft { get; set; }
        public string FingerPrint { get; set; }
        public string RegisteredTo { get; set; }
        public string Modules { get; set; }
        public string Units { get; set; }
        public string Version { get; set; }
        public string HardwareFingerPrint { get; set; }
        public string HostName { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string Key { get; set; }

        public static RegistrationViewModel Populate()
        {
            var info = new RegistrationViewModel();

            try
            {
                var ri = new RegistrationInfo();
                info.RegistrtionCode = ri.RegistrationCode;
                info.Registed = ri.Expired || ri.IsDemo ? "No" : "Yes";
                info.IsDemo = ri.IsDemo;
                info.Daysleft = ri.Expired ? "*** EXPIRED ***" : ri.DaysLeft.ToString();
                info.FingerPrint = ri.FingerPrint;
                info.RegisteredTo = ri.IsDemo ? "*** DEMO ***" : ri.Name;
                info.Modules = ModuleHelper.ToString(ri.Modules);
                info.Units = ri.Units.ToString(CultureInfo.InvariantCulture);

                info.Version = ri.Version;
                // FingerPrint and HardwareFingerPrint both take ri.FingerPrint.
                info.HardwareFingerPrint = ri.FingerPrint;

                info.HostName = Dns.GetHostName();

                return info;
            }
            #region catch
            catch (Exception)
            {
                throw new Exception("Unable to load registration components!");
            }
            #endregion
        }
    }
}
