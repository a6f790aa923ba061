/*
 * Keeps one settings file per client in the settings folder, named after the client's serial with
 * a ".client" extension. The constructor reads that file into the properties marked with the Ini
 * attribute. Save copies the properties back and writes the file. The static members list the
 * serials that have files and delete a file by serial. Every path built from a serial goes through
 * SerialToFileName, which rejects serials that would leave the folder.
 */
using System;
using System.IO;

namespace DrateVex.Config
{
    public class ConnectedClient
    {
        readonly IniFileLight _ini;
        readonly string _filename;

        public ConnectedClient(string serial)
        {
            _filename = SerialToFileName(serial);
            _ini = new IniFileLight(_filename);
            _ini.Populate(this);
        }

        /// <summary>
        /// Joins the folder and serial directly, with no separator added. It then checks that the
        /// resolved file sits in the same directory as a dummy "x.client" in that folder, ignoring
        /// case. A serial such as "..\\other" or "sub\\abc" resolves elsewhere and throws
        /// ArgumentException.
        /// </summary>
        static string SerialToFileName(string serial)
        {
            string folder = AppInfo.SettingsFolder;
            string fileName = folder + serial + ".client";
            string expectedDir = Path.GetDirectoryName(Path.GetFullPath(folder + "x.client"));
            string actualDir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.Equals(expectedDir, actualDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid serial", "serial");
            return fileName;
        }

        public static string[] Clients
        {
            get
            {
                var clients = System.IO.Directory.GetFiles(AppInfo.SettingsFolder, "*.client");
                for (var i = 0; i < clients.Length; i++)
                {
                    // Removes the ".client" extension and then everything up to the last directory
                    // separator, so "folder\\ABC123.client" yields "ABC123".
                    clients[i] = clients[i].Substring(0, clients[i].Length - ".client".Length);
                    var pos = clients[i].LastIndexOf(Path.DirectorySeparatorChar);
                    if (pos > 0)
                        clients[i] = clients[i].Substring(pos + 1);
                }
                return clients;
            }
        }

        public void Save()
        {
            // WriteBack must run before Save, or the file would keep the values read at
            // construction.
            _ini.WriteBack(this);
            _ini.Save(_filename);
        }

        [Ini("default")]
        public string Serial { get; set; }

        [Ini("default")]
        public string Application { get; set; }

        [Ini("default")]
        public string Version { get; set; }

        [Ini("default")]
        public string Model { get; set; }

        [Ini("default")]
        public DateTime LastLoggedIn { get; set; }

        [Ini("default")]
        public string User { get; set; }

        [Ini("default")]
        public DateTime UserLoggedIn { get; set; }

        [Ini("default")]
        public string LastAction { get; set; }

        internal static void Delete(string serial)
        {
            string filename = SerialToFileName(serial);
            if (File.Exists(filename))
                File.Delete(filename);
        }
    }
}
