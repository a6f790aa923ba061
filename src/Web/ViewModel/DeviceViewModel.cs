/*
 * Flattens a DeviceInfo into display strings for a device list. The copying constructor formats
 * both dates and blanks them when the source holds DateTime.MinValue. The parameterless
 * constructor leaves everything null.
 */
using DrateVex.Model;
using System;
using System.ComponentModel;
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class DeviceViewModel
    {

        public string Serial { get; set; }

        public string Application { get; set; }

        public string Version { get; set; }

        public string Model { get; set; }

        public string LastLoggedIn { get; set; }

        public string User { get; set; }

        public string UserLoggedIn { get; set; }

        public string LastSeen { get; set; }

        public string LastAction { get; set; }

        [DisplayName("Employee Group")]
        public string Grouping { get; set; }

        public DeviceViewModel()
        {
        }

        public DeviceViewModel(DeviceInfo c)
        {
            Application = c.AppName;
            LastAction = c.LastAction;
            // DateTime.MinValue becomes an empty string. Other dates use day, abbreviated month,
            // four-digit year and 24-hour time in the current culture.
            LastSeen = c.LastSeen == DateTime.MinValue ? "" : c.LastSeen.ToString("dd MMM yyyy HH:mm:ss");
            Model = c.Hardware;
            Serial = c.Serial;
            User = c.UserName;
            UserLoggedIn = c.UserLoginDate == DateTime.MinValue ? "" : c.UserLoginDate.ToString("dd MMM yyyy HH:mm:ss");
            Version = c.Version;
            Grouping = c.Grouping;
        }
    }
}
