using DrateVex.Interface;
using DrateVex.ModelAdapter;

namespace DrateVex.Config
{
    /// <summary>
    /// What the host hands to the plugin it loads.
    /// </summary>
    public class HostInfo
    {
        public ProgramSettings Settings { get { return ProgramSettings.Instance; } }
    }

    public static class PluginHelper
    {
        /// <summary>
        /// The ERP plugin named by the PlugIn setting; null when no plugin of that name exists.
        /// </summary>
        public static IPlugin LoadPlugin(HostInfo host)
        {
            var name = host.Settings.PlugIn;
            return string.IsNullOrEmpty(name) || name == ErpPlugin.Name ? new ErpPlugin() : null;
        }
    }
}
