using System;
using System.IO;
using System.Reflection;
using DrateVex.Common.Interfaces;

namespace DrateVex.Config
{
    /// <summary>
    /// File locations and version information. The web root is the application base folder; the
    /// settings, stores and log live in its App_Data folder.
    /// </summary>
    public static class AppInfo
    {
        static readonly Assembly Asm = typeof(AppInfo).Assembly;

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        static T Attribute<T>() where T : Attribute
        {
            return (T)System.Attribute.GetCustomAttribute(Asm, typeof(T));
        }

        public static string SettingsFolder { get { return Folder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data")); } }
        public static string ConfigFileName { get { return SettingsFolder + "DrateVex.ini"; } }
        public static string LogConfigFileName { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"); } }
        public static string StorFileName { get { return SettingsFolder + "template.stor"; } }
        public static string LocalStoreFileName { get { return SettingsFolder + "local.ds"; } }
        public static string BatchTrackingFileName { get { return SettingsFolder + "batchtracking.ds"; } }
        public static string ScannerUpdateInfoFileName { get { return SettingsFolder + "ScannerUpdate.txt"; } }
        public static string ScannerUpdateCabFileName { get { return SettingsFolder + "ScannerUpdate.cab"; } }
        public static string CustomPrintLabelQueries { get { return Folder(SettingsFolder + "LabelQueries"); } }

        public static string Version { get { return Asm.GetName().Version.ToString(); } }
        public static DateTime UpdatedUTC { get { return File.GetLastWriteTimeUtc(Asm.Location); } }
        public static string Updated { get { return UpdatedUTC.ToLocalTime().ToString("yyyy-MM-dd HH:mm"); } }
        public static string Product { get { return Attribute<AssemblyProductAttribute>().Product; } }
        public static string CompanyName { get { return Attribute<AssemblyCompanyAttribute>().Company; } }
        public static string Copyright { get { return Attribute<AssemblyCopyrightAttribute>().Copyright; } }
    }

    /// <summary>
    /// AppInfo for callers that take it as a service.
    /// </summary>
    public class AppInfoImpl : IAppInfo
    {
        public string Version { get { return AppInfo.Version; } }
        public string SettingsFolder { get { return AppInfo.SettingsFolder; } }
    }
}
