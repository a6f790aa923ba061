/*
 * Builds the settings page model and writes it back. Load reads each ProgramSettings property
 * marked with IniAttribute plus any settings the loaded plugin declares, fetches each value from
 * the passed settings, drops options that don't fit the current plugin or enabled modules, masks
 * stored passwords, and files every option under its section in the "" group. GroupAndSortOptions
 * then regroups each section. UpdateIniAndSave reverses the flow: it writes each option back into
 * freshly loaded settings, replaces the barcode rules and saves.
 */
using DrateVex.Config;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using System.Reflection;
using DrateVex.Model;
using DrateVex.Interfaces.Plugin;

namespace DrateVex.Web.ViewModel
{
    public class ConfigurationViewModel
    {
        /// <summary>
        /// Shown instead of a non-empty stored password. UpdateIniAndSave skips any password still
        /// equal to it, so a password field left untouched keeps the stored password.
        /// </summary>
        private const string HIDE_PASSWORD = "[[PASSWORD IS HIDDEN :( ]]";
        public string Message { get; set; }
        public string LastUpdated { get; set; }

        /// <summary>
        /// Section title, then group name, then options. After Load, group keys are each option's
        /// Group, with null mapped to "".
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ConfigurationOption>>> Options { get; private set; }

        public List<BarcodeRuleViewModel> BarcodeRules { get; private set; }

        public ConfigurationViewModel()
        {
            Options = new Dictionary<string, Dictionary<string, List<ConfigurationOption>>>();
            BarcodeRules = new List<BarcodeRuleViewModel>();
        }

        /// <summary>
        /// Returns the public properties of type a that declare the attribute themselves; inherit
        /// is false, so inherited attribute declarations are ignored.
        /// </summary>
        static PropertyInfo[] GetPropertiesWithAttributes(Type a, Type attribute)
        {
            return a.GetProperties().Where(p => p.GetCustomAttributes(attribute, false).Length > 0).ToArray();
        }

        /// <summary>
        /// Load all setting
        /// 1. Program settings
        /// 2. Plugins
        /// 
        /// Settings that are not relevant to current PlugIn will be excluded
        /// </summary>
        public static ConfigurationViewModel Load(ProgramSettings ps)
        {
            var result = new ConfigurationViewModel();

            PropertyInfo[] propertiesWithAttributes = GetPropertiesWithAttributes(typeof(ProgramSettings), typeof(IniAttribute));


            List<ISetting> settingProperties = new List<ISetting>();
            // GetPropertySetting yields null for properties without IniAttribute; those and hidden
            // settings are dropped before any value is read.
            settingProperties.AddRange(propertiesWithAttributes.Select(p => GetPropertySetting(p)).Where(t => t != null && !t.IsHidden));

            //Load plugins
            try
            {
                // Any failure to load the plugin or read its CustomSettings is swallowed, and only
                // the program settings are used.
                IPlugin iplugin = PluginHelper.LoadPlugin(new HostInfo());
                settingProperties.AddRange(iplugin.CustomSettings);
            }
            catch
            {
                // do nothing if the plugins doesnt have additional setting
            }

            // Each setting is paired with its current value from ps before filtering. Plugin
            // settings reach the hidden check only here.
            foreach (var co in settingProperties.Select(t => ConfigurationOption.Create(t, ps.Read(t))).Where(t => !IsConfigurationOptionExcluded(t, ps)))
            {
                if (co.IsPassword && !string.IsNullOrEmpty(co.Value))
                {
                    co.Value = HIDE_PASSWORD;
                }
                AddOption(result, co);
            }

            // barcode rules
            result.BarcodeRules.AddRange(ps.BarcodeHandlingRules.Select(t => new BarcodeRuleViewModel() { Match = t.Match, Replace = t.Replace, Symbology = t.Symbology }));
            // Blank rows give the form slots for new rules. UpdateIniAndSave discards any whose
            // Match is still empty.
            result.BarcodeRules.Add(new BarcodeRuleViewModel());
            result.BarcodeRules.Add(new BarcodeRuleViewModel());
            result.BarcodeRules.Add(new BarcodeRuleViewModel());


            // Must follow every AddOption call, because it treats each section's "" group as the
            // section's full option list.
            result.GroupAndSortOptions();

            return result;
        }

        /// <summary>
        /// Returns the IniAttribute instance itself, with Key set to the property name and Type to
        /// the property type, so the attribute serves as the ISetting. Returns null when the
        /// property lacks the attribute.
        /// </summary>
        private static ISetting GetPropertySetting(PropertyInfo p)
        {
            var result = (p.GetCustomAttributes(typeof(IniAttribute), false).FirstOrDefault() as IniAttribute);
            if (result == null)
            {
                return result;
            }
            result.Key = p.Name;
            result.Type = p.PropertyType;
            return result;
        }

        /// <summary>
        /// Text up to and including the first underscore is dropped unless that underscore is the
        /// first character. A space goes before each upper-case letter except the first, and
        /// underscores become spaces. For example "Sync_LastUpdated" becomes "LastUpdated", then
        /// "Last Updated".
        /// </summary>
        public static string GenerateName(string Key)
        {
            string s = Key;
            int p = Key.IndexOf('_');
            if (p > 0)
                s = Key.Substring(p + 1);
            // Each input character writes at most two characters, so twice the length always fits.
            // j counts the characters actually written.
            char[] na = new char[s.Length * 2];
            int j = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if ((i > 0) && (char.IsUpper(s[i])))
                {
                    na[j] = ' ';
                    j++;
                }
                na[j] = (s[i] == '_') ? ' ' : s[i];
                j++;
            }
            return new string(na, 0, j);
        }

        /// <summary>
        /// Fills DisplayName from the key when empty and creates the section on first use. All
        /// options go into the "" group; GroupAndSortOptions splits them by Group later.
        /// </summary>
        private static void AddOption(ConfigurationViewModel cvm, ConfigurationOption configurationOption)
        {
            string sectionName = configurationOption.SectionTitle;

            if (String.IsNullOrEmpty(configurationOption.DisplayName))
            {
                configurationOption.DisplayName = ConfigurationViewModel.GenerateName(configurationOption.Key);
            }


            if (!cvm.Options.ContainsKey(sectionName))
            {
                cvm.Options[sectionName] = new Dictionary<string, List<ConfigurationOption>>();
                // NOTE: "" is group for when none is specified (null & empty string)
            }

            if (!cvm.Options[sectionName].ContainsKey(""))
            {
                cvm.Options[sectionName][""] = new List<ConfigurationOption>();
            }

            cvm.Options[sectionName][""].Add(configurationOption);
        }

        /// <summary>
        /// True for hidden options and for connection string keys under one named plugin. Also true
        /// for the two warehouse options under another plugin, and the second connection string
        /// there while ASP_SALES is on. Kitting-group options are excluded while KITTING is
        /// disabled. Comparisons ignore case.
        /// </summary>
        private static bool IsConfigurationOptionExcluded(ConfigurationOption co, ProgramSettings ps)
        {
            var currentPlugin = ps.PlugIn;

            if (co.IsHidden)
            {
                return true;
            }

            if (co.Key.StartsWith("ConnectionString") && string.Compare(currentPlugin, "Zoho", true) == 0)
            {
                return true;
            }

            if (co.Key.StartsWith("ConnectionString2") && string.Compare(currentPlugin, "Zoho", true) == 0)
            {
                return true;
            }


            //if from another VS Spec dont include:
            if (!string.IsNullOrEmpty(co.SupportedPlugins) && !co.SupportedPlugins.Split(',', ';').Any(t => string.Equals(t?.Trim(), currentPlugin, StringComparison.InvariantCultureIgnoreCase)))
            {
                // SupportedPlugins is a comma or semicolon separated list. An empty list admits
                // every plugin; otherwise one entry must match the current plugin, ignoring case
                // and surrounding spaces.
                return true;
            }

            if (string.Compare(co.Key, "Transfer_Between_Warehouses", true) == 0 && string.Compare(currentPlugin, "Jiwa", true) == 0)
            {
                return true;
            }

            if (string.Compare(co.Key, "Consolidation_Between_Warehouses", true) == 0 && string.Compare(currentPlugin, "Jiwa", true) == 0)
            {
                return true;
            }

            // hide connection string2 for jiwa when the sales module is enabled
            if (string.Compare(co.Key, "ConnectionString2", true) == 0 &&
                (ps.IsModuleEnabled(Interface.Modules.ASP_SALES) && string.Compare(ps.PlugIn, "Jiwa", true) == 0))
            {
                return true;
            }

            if (!ps.IsModuleEnabled(Interface.Modules.KITTING) && string.Compare(co.Group, "Kitting", true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The query captures each section's "" list before the section is cleared, so the deferred
        /// query still finds the items. Sorting by DisplayOrder, Group, DisplayName happens before
        /// grouping. Groups therefore appear in the order of their first sorted member, and items
        /// stay sorted inside each group. It relies on the "" group AddOption creates, so it runs
        /// once per load.
        /// </summary>
        private void GroupAndSortOptions()
        {

            foreach (var sectionName in Options.Keys)
            {
                var groupQuery =
                  from o in Options[sectionName][""]
                  orderby o.DisplayOrder, o.Group, o.DisplayName
                  group o by o.Group ?? "";


                // sort the items

                Options[sectionName].Clear();

                // add sorted items to existing list
                foreach (var o in groupQuery)
                {
                    Options[sectionName].Add(o.Key ?? "", o.ToList());
                }
            }

        }



        /// <summary>
        /// Settings are loaded from the ini first. Values with no entry in Options, such as hidden
        /// or excluded settings, therefore keep their loaded values when saved.
        /// </summary>
        internal void UpdateIniAndSave()
        {
            ProgramSettings ps = new ProgramSettings();
            ps.LoadFromIni();
            // Save the ini settings
            foreach (var sectionName in Options.Keys)
            {
                foreach (var g in Options[sectionName].Keys)
                {
                    Options[sectionName][g].ForEach(t => {
                        if (t.IsPassword && t.Value == HIDE_PASSWORD)
                        {
                            return;
                        }
                        ps.Write(t, t.Value);
                    });
                }
            }

            // Save the barcode rules

            ps.BarcodeHandlingRules = BarcodeRules.Where(t => !string.IsNullOrEmpty(t.Match));

            ps.SaveToIni();


            // ProgramSettings.Load reset
            var s = ProgramSettings.Instance.Company;
        }
    }



    /// <summary>
    /// One barcode rewrite rule as edited on the settings form, with display labels for its three
    /// fields.
    /// </summary>
    public class BarcodeRuleViewModel : DrateVex.Interface.Config.IBarcodeRule
    {

        [DisplayName("Barcode Symbology")]
        public string Symbology { get; set; }

        [DisplayName("Matching Pattern")]
        public string Match { get; set; }

        [DisplayName("Replace")]
        public string Replace { get; set; }

        /// <summary>
        /// A new array on every read. The first entry has an empty value for no symbology; every
        /// Text equals its Value.
        /// </summary>
        public IEnumerable<SelectListItem> AvailableSymbologies
        {
            get
            {
                return new SelectListItem[] {
                    new SelectListItem{ Text="", Value=""},
                    new SelectListItem{ Text="Code 39", Value="Code 39"},
                    new SelectListItem{ Text="Codabar", Value="Codabar"},
                    new SelectListItem{ Text="EAN Addon", Value="EAN Addon"},
                    new SelectListItem{ Text="EAN", Value="EAN"},
                    new SelectListItem{ Text="UPC Addon", Value="UPC Addon"},
                    new SelectListItem{ Text="UPC", Value="UPC"},
                    new SelectListItem{ Text="Industrial 2 of 5", Value="Industrial 2 of 5"},
                    new SelectListItem{ Text="Interleaved 2 of 5", Value="Interleaved 2 of 5"},
                    new SelectListItem{ Text="Code 93", Value="Code 93"},
                    new SelectListItem{ Text="Code 128", Value="Code 128"},
                    new SelectListItem{ Text="MSI", Value="MSI"},
                    new SelectListItem{ Text="IATA", Value="IATA"},
                    new SelectListItem{ Text="RSS-14", Value="RSS-14"},
                    new SelectListItem{ Text="RSS Limited", Value="RSS Limited"},
                    new SelectListItem{ Text="RSS Expanded", Value="RSS Expanded"},
                    new SelectListItem{ Text="RSS-14 Stacked", Value="RSS-14 Stacked"},
                    new SelectListItem{ Text="RSS Expanded Stacked", Value="RSS Expanded Stacked"},
                };
            }
        }
    }
}
