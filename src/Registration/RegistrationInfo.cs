using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DrateVex.Config;
using DrateVex.Interface;

namespace DrateVex.Registration
{
    /// <summary>
    /// The licence of this installation: units, modules and expiry. No licence key can be checked
    /// here, so every key is refused and the installation stays unlicensed: no units, no modules.
    /// </summary>
    public class RegistrationInfo
    {
        public RegistrationInfo()
        {
            Name = "";
            RegistrationCode = "";
            Expired = true;
            Modules = Modules.None;
            Version = AppInfo.Version;
            FingerPrint = string.Join("-", new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()))
                .Take(8).Select(b => b.ToString("X2")));
        }

        public int Units { get; private set; }
        public bool Expired { get; private set; }
        public bool IsDemo { get; private set; }
        public string Name { get; private set; }
        public Modules Modules { get; private set; }
        public int DaysLeft { get; private set; }
        public string RegistrationCode { get; private set; }
        public string FingerPrint { get; private set; }
        public string Version { get; private set; }

        /// <summary>
        /// Registers the installation to name with key; false when the key is refused.
        /// </summary>
        public static bool Register(string name, string key)
        {
            return false;
        }
    }

    public static class ModuleHelper
    {
        /// <summary>
        /// Module names separated by ';' or ',' as flags; unknown names are skipped.
        /// </summary>
        public static Modules ToEnum(string modules)
        {
            var result = Modules.None;
            foreach (var name in (modules ?? "").Split(';', ','))
            {
                Modules m;
                if (Enum.TryParse(name.Trim(), true, out m))
                    result |= m;
            }
            return result;
        }

        public static string ToString(Modules modules)
        {
            return modules.ToString().Replace(", ", ";");
        }
    }
}
