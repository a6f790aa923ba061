using System;
using DrateVex.Interfaces.Plugin;

namespace DrateVex.Config
{
    /// <summary>
    /// Maps a property to a key of an INI section; the key is the property name unless Key is set.
    /// The rest describes the setting on the settings page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IniAttribute : Attribute, ISetting
    {
        public IniAttribute(string section) : this(section, null) { }

        public IniAttribute(string section, object defaultValue)
        {
            Section = section;
            DefaultValue = defaultValue;
        }

        public string Section { get; private set; }
        public string Key { get; set; }
        public object DefaultValue { get; private set; }
        public Type Type { get; set; }
        public bool IsPassword { get; set; }
        public bool IsHidden { get; set; }
        public bool IsCustom { get { return false; } }
        public float DisplayOrder { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string SectionTitle { get; set; }
        public string SupportedPlugins { get; set; }
    }
}
