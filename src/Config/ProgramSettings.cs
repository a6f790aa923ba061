/*
 * Holds the program's settings as public properties, each tagged with an IniAttribute that gives
 * its ini section and default, and shares one object through Instance. The first read of Instance
 * builds that object, loads the ini file, copies registration data from RegistrationInfo over the
 * matching properties, and converts the old carton-label flag into a packing mode, saving if it
 * changed anything. Later reads compare the file's write time with the static iniDateTime and
 * reload the same object on any difference. Barcode rules round-trip through numbered ini
 * sections, settings marked custom live in a CUSTOM dictionary, and Read and Write reach either
 * store by key. CanPrint combines the enabled-module mask with the per-module print-option
 * strings.
 */
using DrateVex.Interface;
using DrateVex.Interface.Config;
using DrateVex.Interface.LabelPrinting;
using DrateVex.Interfaces.Plugin;
using DrateVex.Registration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DrateVex.Config {
  /// <summary>
  /// A config file parser
  /// </summary>
  public class ProgramSettings : IProgramSettings {

    /// <summary>
    /// A barcode modification rule
    /// </summary>
    public class BarcodeRule : IBarcodeRule {
      /// <summary>
      /// Identifies how the barcode was printed. Only these types are currently supported: CODE128, CODE39
      /// </summary>
      public string Symbology { get; set; }

      /// <summary>
      /// The pattern to try to match when considering this rule
      /// </summary>
      public string Match { get; set; }

      /// <summary>
      /// A modified result when a rule is matches, and may contain capture groups. If the field is blank, the barcode is usually rejected.
      /// </summary>
      public string Replace { get; set; }
    }

    /// <summary>
    /// Split a string into individual items
    /// </summary>
    /// <param name="setting"></param>
    /// <returns></returns>
    public static string[] SplitValues(string setting) {
      // A null, empty or whitespace-only setting returns an empty array before Split is reached,
      // so callers such as ContainsOption can always enumerate the result. For example, "   "
      // gives zero items, not one blank item.
      if (String.IsNullOrEmpty(setting) || setting.Trim() == "") {
        return new string[] { };
      }
      // Semicolons and commas both separate items. Empty pieces are dropped before trimming, so
      // "1; 2,,3 " splits into "1", " 2", "", "3 ", loses the "" and then trims to "1", "2", "3".
      // A piece made only of spaces, as in "1; ;2", passes the empty test and comes back as an
      // empty string after trimming.
      return setting.Split(';', ',').Where(t => !String.IsNullOrEmpty(t)).Select(t => t.Trim()).ToArray();
    }

    /// <summary>
    /// Check if printing a specific label type is enabled
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool CanPrint(PrintLabelTypes type) {
      // check if printing is disabled
      if (!IsModuleEnabled(Modules.Printing)) {
        // The module check comes first. If printing is not enabled, every label type returns
        // false, including the types below that otherwise always print.
        return false;
      }

      // Each option-driven label type maps to one print-options string and one phase: PRINT_BEFORE
      // ("1") or PRINT_AFTER ("2"). For example, Receive_PrintOptions = "1;2" makes both receiving
      // cases true, while "2" alone makes only ReceivingAfterReceiving true.
      switch (type) {
        // Receive
        case PrintLabelTypes.ReceivingBeforeReceiving:
          // ContainsOption returns false for a blank string, so an empty Receive_PrintOptions
          // means no labels before receiving.
          return ContainsOption(Receive_PrintOptions, PRINT_BEFORE);
        case PrintLabelTypes.ReceivingAfterReceiving:
          return ContainsOption(Receive_PrintOptions, PRINT_AFTER);
        case PrintLabelTypes.ReceivingSsccLabel:
          // Receiving SSCC labels do not depend on any print-options string. Once the printing
          // module is enabled, they are always allowed.
          return true;

        // Import Costing
        case PrintLabelTypes.ImportCostingBeforeReceiving:
          // Import costing reads its own option string, separate from Receive_PrintOptions, even
          // though both describe before and after receiving.
          return ContainsOption(ImportCosting_PrintOptions, PRINT_BEFORE);
        case PrintLabelTypes.ImportCostingAfterReceiving:
          return ContainsOption(ImportCosting_PrintOptions, PRINT_AFTER);

        // Pick & Pack
        case PrintLabelTypes.PickAndPackBeforePick:
          return ContainsOption(PickAndPack_PrintOptions, PRINT_BEFORE);
        case PrintLabelTypes.PickAndPackAfterPick:
          return ContainsOption(PickAndPack_PrintOptions, PRINT_AFTER);
        case PrintLabelTypes.PickAndPackSsccLabel:
          // As with receiving, pick-and-pack SSCC labels need only the printing module.
          return true;

        // Pick & Store
        case PrintLabelTypes.PickAndStoreBeforePick:
          // Pick & Store uses its own string, so values set for Pick & Pack do not carry over to
          // it.
          return ContainsOption(PickAndStore_PrintOptions, PRINT_BEFORE);
        case PrintLabelTypes.PickAndStoreAfterPick:
          return ContainsOption(PickAndStore_PrintOptions, PRINT_AFTER);

        // Consolidation
        case PrintLabelTypes.ConsolidationBeforeConsolidation:
          // Consolidation has only a before phase here. A "2" in Consolidation_PrintOptions
          // matches no case in this switch.
          return ContainsOption(Consolidation_PrintOptions, PRINT_BEFORE);

        // Dispatch
        case PrintLabelTypes.DispatchCartonLabel:
          // Dispatch carton and package labels, generic labels and sales carton labels have no
          // options string. They print whenever the printing module is enabled.
          return true;
        case PrintLabelTypes.DispatchPackageLabel:
          return true;

        // Generic label
        case PrintLabelTypes.GenericLabel:
          return true;

        // Sales
        case PrintLabelTypes.SalesCartonLabel:
          return true;

        // Any PrintLabelTypes value without its own case above is refused, even when printing is
        // enabled.
        default:
          return false;
      }
    }

    /// <summary>
    /// print before picking or receiving
    /// </summary>
    public const string PRINT_BEFORE = "1";
    /// <summary>
    /// print after picking or receiving
    /// </summary>
    public const string PRINT_AFTER = "2";
    /// <summary>
    /// reference to singleton
    /// </summary>
    internal static ProgramSettings Instance {
      // The first read builds and loads the shared object. Every later read instead checks whether
      // the ini file has been rewritten and reloads it in place, so callers always receive the
      // same reference.
      get {
        // This is double-checked locking. The outer test keeps later reads out of the creation
        // block, and the inner test stops a thread that waited on SyncRoot from building a second
        // object. _instance is assigned before loading finishes, so another thread that sees it
        // non-null takes the else branch. That thread then blocks on the same lock until this
        // block is done.
        if (_instance == null) {
          lock (SyncRoot) {
            if (_instance == null) {

              // create object
              _instance = new ProgramSettings();

              // registration info
              var info = new RegistrationInfo();

              // load ini file
              _instance.LoadFromIni();

              // store the registration information
              _instance.RegisteredUnits = info.Units;
              // These assignments run after LoadFromIni. On first load, the values from
              // RegistrationInfo therefore replace anything the ini held for these hidden
              // APPLICATION keys.
              _instance.RegistrationIsDemo = info.IsDemo;
              _instance.RegistrationExpired = info.Expired;
              _instance.RegisteredTo = info.Name;
              // The module flags are stored as text. EnabledModules later turns this text back
              // into flags with ModuleHelper.ToEnum.
              _instance.RegistrationModules = info.Modules.ToString();
              _instance.RegistrationDaysLeft = info.DaysLeft;

              // The option for carton label printing was renamed.  To
              // avoid breaking anything inadvertently, we'll convert the old value to
              // the new scheme.
              if (Instance.Dispatch_UseCartonLabels && Instance.Dispatch_PackingMode == 0) {
                // The migration runs only when the old flag is set and no packing mode is chosen.
                // For example, UseCartonLabels = true with PackingMode = 0 becomes PackingMode = 1
                // with the flag cleared. PackingMode = 2 leaves both values untouched and nothing
                // is saved.
                Instance.Dispatch_PackingMode = 1; // continuous mode
                // Reading Instance inside its own getter re-enters it. _instance is already set,
                // so the call goes to the else branch. Its lock succeeds because Monitor locks are
                // re-entrant for the thread that already holds them, and it may reload the file
                // before the assignment.
                Instance.Dispatch_UseCartonLabels = false;

                // write back to ini file (removes use carton labels)
                _instance.Save();
              }
            }
          }
        }
        else {
          // After creation, every read of Instance takes the lock and queries the file's write
          // time. Because of the lock, only one thread at a time can compare the time and run
          // LoadFromIni.
          lock (SyncRoot) {
            // On a changed write time, LoadFromIni runs on this same object, so existing
            // references see the reloaded values.
            _instance.CheckIfIniChanged();
          }
        }
        // All callers share this one object. Changes made through it reach disk only through Save.
        return _instance;
      }
      set {
        // The setter replaces the shared object without taking SyncRoot and without loading
        // anything. On the next get, the else branch compares the file time with the static
        // iniDateTime and reloads into the assigned object if they differ.
        _instance = value;
      }
    }
    /// <summary>
    /// Declared volatile so the unlocked null test in Instance sees the reference assigned inside
    /// the lock.
    /// </summary>
    private static volatile ProgramSettings _instance;
    /// <summary>
    /// Guards both creation in Instance and each reload check after it.
    /// </summary>
    private static readonly object SyncRoot = new object();
    /// <summary>
    /// Cache for EnabledModules. Modules.None means it has not been computed yet.
    /// </summary>
    private Modules _m;
    /// <summary>
    /// Group names shared by the connection-string properties, so the settings for the first and
    /// second data source are grouped together.
    /// </summary>
    private const string CONNECTION_STRING_GROUP = "Database Connection";
    private const string CONNECTION_STRING_GROUP2 = "Database Connection (Second Data Source)";
    /// <summary>
    /// Values of the CUSTOM ini section, keyed by setting key. Read and Write use it for settings
    /// with IsCustom set, and SaveToIni writes every entry back.
    /// </summary>
    private Dictionary<string, string> CustomValues = new Dictionary<string, string>();
    /// <summary>
    /// Static, so it holds the write time of the file last loaded by any instance. An object
    /// assigned through the Instance setter before any load is loaded on its next read, because the
    /// file time differs from MinValue.
    /// </summary>
    static DateTime iniDateTime = DateTime.MinValue;
    /// <summary>
    /// Backing array for BarcodeHandlingRules. It starts empty, so the property can be enumerated
    /// before any rules are read.
    /// </summary>
    private IBarcodeRule[] _rules = new IBarcodeRule[0];

    #region Load'n'Save

    /// <summary>
    /// Only these two values are set here. All other properties keep their type defaults until
    /// LoadFromIni or LoadFromString populates them; Instance calls LoadFromIni right after
    /// construction.
    /// </summary>
    internal ProgramSettings() {
      // Goes through the property setter, which copies the empty array into _rules.
      BarcodeHandlingRules = new BarcodeRule[] { };
      // Matches the attribute default of true for this key, so an object that is never populated
      // still allows scanning employee IDs.
      AllowScanningEmployeeId = true;
    }

    /// <summary>
    /// Loads settings from ini text instead of the file. Attributed properties and barcode rules
    /// are read, but CustomValues and iniDateTime are left as they were.
    /// </summary>
    internal void LoadFromString(string data) {
      // The reader wraps the rewound in-memory stream built by ToStream.
      var ini = new IniFileLight(new StreamReader(ToStream(data)));
      ini.Populate(this);
      ReadRules(ini);
    }

    /// <summary>
    /// Reads the configured file into this object and records its write time for CheckIfIniChanged.
    /// Instance calls it on creation and whenever that time changes.
    /// </summary>
    internal void LoadFromIni() {
      // The timestamp is recorded before the file is read. A write that lands during reading
      // then still shows as a change on the next check, and the file is read again.
      iniDateTime = File.GetLastWriteTimeUtc(AppInfo.ConfigFileName);
      var ini = new IniFileLight(AppInfo.ConfigFileName);
      ini.Populate(this);
      // CustomValues is replaced, not merged, so keys set through Write but not saved are lost on
      // reload. When the file has no CUSTOM section, an empty dictionary is used, so Read can test
      // keys without a null check.
      CustomValues = ini.Sections.ContainsKey("CUSTOM")
        ? ini.Sections["CUSTOM"]
        : new Dictionary<string, string>();

      // Rules are read last. ReadRules replaces BarcodeHandlingRules entirely, so rules from an
      // earlier load do not survive.
      ReadRules(ini);
    }

    /// <summary>
    /// Reload if the ini file has changed
    /// </summary>
    private void CheckIfIniChanged() {
      // Any difference triggers a reload, not only a newer time. Replacing the file with an older
      // copy also reloads it.
      if (iniDateTime != File.GetLastWriteTimeUtc(AppInfo.ConfigFileName)) {
        LoadFromIni();
      }
    }

    /// <summary>
    /// Writes this object back into the configured file: attributed properties through WriteBack,
    /// then the barcode rules, then every CUSTOM entry.
    /// </summary>
    internal void SaveToIni() {
      var ini = new IniFileLight(AppInfo.ConfigFileName);
      ini.WriteBack(this);
      // WriteRules renumbers from zero, so gaps left by rules that ReadRules skipped disappear on
      // save.
      WriteRules(ini);
      // Null custom values are written as empty strings.
      foreach (var key in CustomValues.Keys) {
        ini.Write("CUSTOM", key, CustomValues[key] ?? "");
      }
      // SaveToIni does not update iniDateTime. Saving therefore changes the file's write time, and
      // the next read of Instance sees a difference and reloads the file just written.
      ini.Save(AppInfo.ConfigFileName);
    }

    /// <summary>
    /// Public persistence entry point of IProgramSettings. It writes to the configured ini file,
    /// not to a string.
    /// </summary>
    public void Save() {
      SaveToIni();
    }

    /// <summary>
    /// Serialises the attributed properties and barcode rules to ini text through a new
    /// IniFileLight. No CUSTOM entries are written, so LoadFromString on the result restores
    /// properties and rules only.
    /// </summary>
    internal string SaveToString() {
      // The writer is not disposed, because disposing a StreamWriter also closes the MemoryStream
      // it wraps, and the stream is still read below.
      var s = new MemoryStream();
      var sw = new StreamWriter(s);
      var ini = new IniFileLight();
      ini.WriteBack(this);
      WriteRules(ini);
      ini.Save(sw);
      // Flush moves buffered text into the stream and Position = 0 rewinds it. Without either step
      // the reader would return an empty or partial string.
      sw.Flush();
      s.Position = 0;
      // A new StreamReader reads from the rewound position to the end and returns the whole ini
      // text.
      return new StreamReader(s).ReadToEnd();
    }

    /// <summary>
    /// Returns a rewound MemoryStream holding str, encoded with StreamWriter's default UTF-8
    /// encoding. The caller owns the stream.
    /// </summary>
    private static Stream ToStream(string str) {
      var s = new MemoryStream();
      var sw = new StreamWriter(s);
      sw.Write(str);
      // Flush pushes the text from the writer's buffer into the stream. Position = 0 lets the
      // StreamReader in LoadFromString start at the first character.
      sw.Flush();
      s.Position = 0;
      return s;
    }

    /// <summary>
    /// Rules live in numbered sections, BarcodeRule_0 up to BarcodeRule_(Count - 1), with the count
    /// stored under BarcodeRules/Count.
    /// </summary>
    private void ReadRules(IniFileLight ini) {
      var rules = new List<BarcodeRule>();
      int count;
      try {
        // If Count is absent, non-numeric or too large for an int, int.Parse throws and the result
        // is zero rules. A negative count also yields none, because the loop below does not run.
        count = int.Parse(ini.Read("BarcodeRules", "Count"));
      }
      catch (Exception) {
        count = 0;
      }
      for (var i = 0; i < count; i++) {
        var rule = new BarcodeRule();
        // Section names use the raw index i. Count = 3 therefore reads BarcodeRule_0,
        // BarcodeRule_1 and BarcodeRule_2, whether or not each section has content.
        var section = string.Format("BarcodeRule_{0}", i);
        // Each rule's three keys are read independently. A rule is kept with an empty Symbology or
        // Replace as long as its Match is not the empty string.
        rule.Symbology = ini.Read(section, "Symbology");
        rule.Match = ini.Read(section, "Match");
        rule.Replace = ini.Read(section, "Replace");
        // Rules with an empty Match are skipped without renumbering. With Count = 3 and an empty
        // Match in BarcodeRule_1, the list holds rules 0 and 2. The next WriteRules saves them as
        // BarcodeRule_0 and BarcodeRule_1 with Count = 2.
        if (rule.Match != "") {
          rules.Add(rule);
        }
      }
      // Cast is lazy, but the BarcodeHandlingRules setter calls ToArray, so the rules are copied
      // into _rules at this point.
      BarcodeHandlingRules = rules.Cast<IBarcodeRule>();
    }

    private void WriteRules(IniFileLight ini) {
      // The count is formatted with the invariant culture and equals the array length, so it
      // always matches the number of sections written below.
      ini.Write("BarcodeRules", "Count", BarcodeHandlingRules.Count().ToString(CultureInfo.InvariantCulture));
      var i = 0;
      foreach (var rule in BarcodeHandlingRules) {
        // i follows enumeration order, so sections are contiguous from BarcodeRule_0 and agree
        // with the Count written above.
        var section = string.Format("BarcodeRule_{0}", i);
        // Symbology, Match and Replace are written as they are, including empty values.
        ini.Write(section, "Symbology", rule.Symbology);
        ini.Write(section, "Match", rule.Match);
        ini.Write(section, "Replace", rule.Replace);
        i++;
      }
    }
    #endregion

    #region Read Write Settings

    #region Application

    /// <summary>
    /// Server date and time
    /// </summary>
    [IniAttribute("APPLICATION", 0, IsHidden = true)]
    public double ServerDateTime { get; set; }

    /// <summary>
    /// A comma separated list of modules licensed for use
    /// </summary>
    [IniAttribute("APPLICATION", "", IsHidden = true)]
    public string RegistrationModules { get; set; }

    /// <summary>
    /// True if the installed license is a demo key
    /// </summary>
    [IniAttribute("APPLICATION", false, IsHidden = true)]
    public bool RegistrationIsDemo { get; set; }

    /// <summary>
    /// True if the license is expired
    /// </summary>
    [IniAttribute("APPLICATION", false, IsHidden = true)]
    public bool RegistrationExpired { get; set; }

    /// <summary>
    /// The name on the registration
    /// </summary>
    [IniAttribute("APPLICATION", "", IsHidden = true)]
    public string RegisteredTo { get; set; }

    /// <summary>
    /// Days the registration has left before it runs out
    /// </summary>
    [IniAttribute("APPLICATION", (int)0, IsHidden = true)]
    public int RegistrationDaysLeft { get; set; }

    /// <summary>
    /// Number of units in the registration key
    /// </summary>
    [IniAttribute("APPLICATION", (int)0, IsHidden = true)]
    public int RegisteredUnits { get; set; }

    /// <summary>
    /// Service version info
    /// </summary>
    [IniAttribute("APPLICATION", "", IsHidden = true)]
    public string ServiceVersion { get; set; }

    /// <summary>
    /// Database description
    /// </summary>
    [IniAttribute("APPLICATION", "", IsHidden = true)]
    public string Database { get; set; }

    /// <summary>
    /// Company name
    /// </summary>
    [IniAttribute("APPLICATION", "", IsHidden = true)]
    public string Company { get; set; }

    /// <summary>
    /// Connection string used for connection to the database
    /// </summary>
    [IniAttribute("APPLICATION", "", DisplayOrder = 1.0f, Group = CONNECTION_STRING_GROUP, Description = @"The Connection String allows connection to databases and/or hosts. This setting  
                depends on the plugin used.")]
    public string ConnectionString { get; set; }

    /// <summary>
    /// User name used for connection to the database
    /// </summary>
    [IniAttribute("APPLICATION", "", DisplayOrder = 1.1f, Group = CONNECTION_STRING_GROUP,
    DisplayName = "Database Username:", Description = " Only required if windows authentication not used.")]
    public string ConnectionString_UserName { get; set; }

    /// <summary>
    /// Password used for connection to the database
    /// </summary>
    [IniAttribute("APPLICATION", "", DisplayOrder = 1.2f, Group = CONNECTION_STRING_GROUP,
    DisplayName = "Database password:", IsPassword = true, Description = " Only required if windows authentication not used.")]
    public string ConnectionString_Password { get; set; }

    /// <summary>
    /// SupportedPlugins = "ABM" ties this setting and the next two second-data-source settings to
    /// that plugin name. It is the same value that PlugIn defaults to.
    /// </summary>
    [IniAttribute("APPLICATION", "", DisplayOrder = 2.0f,
    SupportedPlugins = "ABM", Group = CONNECTION_STRING_GROUP2, Description = @"The Connection String allows connection to a second databases and/or hosts. This setting  
                depends on the plugin used.")]
    public string ConnectionString2 { get; set; }

    [IniAttribute("APPLICATION", "", DisplayOrder = 2.1f,
    SupportedPlugins = "ABM", Group = CONNECTION_STRING_GROUP2,
    DisplayName = "Database Username:", Description = " Only required if windows authentication not used.")]
    public string ConnectionString2_UserName { get; set; }

    [IniAttribute("APPLICATION", "", DisplayOrder = 2.2f,
    SupportedPlugins = "ABM", Group = CONNECTION_STRING_GROUP2,
    DisplayName = "Database password:", IsPassword = true, Description = " Only required if windows authentication not used.")]
    public string ConnectionString2_Password { get; set; }

    /// <summary>
    /// Hidden, with "ABM" as the default. An ini without this key therefore selects the plugin that
    /// the second-data-source settings are limited to.
    /// </summary>
    [IniAttribute("APPLICATION", "ABM", DisplayName = "ERP/WMS", DisplayOrder = 4, IsHidden = true, Description = @"
            This setting configures DrateVex to use the specified ERP/WMS system.")]
    public string PlugIn { get; set; }

    /// <summary>
    /// Modules to be hidden, if any 
    /// </summary>
    [IniAttribute("APPLICATION", "", Description = @"
            You can hide DrateVex modules from appearing on the scanner. <br>
            If more than one module is specified, separate the modules with semicolons.<br>A list of valid modules names can be found in the <b>SupportedModules</b> key located on the <b>Info</b> page in the [Application] section.")]
    public string HideModules { get; set; }

    /// <summary>
    /// an overview of supported modules
    /// </summary>
    [IniAttribute("APPLICATION", "", IsHidden = true)]
    public string SupportedModules { get; set; }

    /// <summary>
    /// Defaults to true. It is the only APPLICATION flag in this object whose default is enabled.
    /// </summary>
    [IniAttribute("APPLICATION", true, IsHidden = true, Description = "Compressing data during data transfer improves data transfer over a slow network.")]
    public bool CompressDataTransfer { get; set; }

    [IniAttribute("APPLICATION", false, IsHidden = true)]
    public bool PrintPalletBarcodes { get; set; }

    #endregion
    #region Printing

    /// <summary>
    /// Stored under the APPLICATION section even though SectionTitle is PRINTING; the storage
    /// section and the display heading are set separately.
    /// </summary>
    [IniAttribute("APPLICATION", "", DisplayOrder = 1.0f, SectionTitle = "PRINTING", Description = "Sets the address of the DrateVex Print Server.")]
    public string PrintServerAddress { get; set; }
    #endregion
    #region Application Common

    [IniAttribute("APPLICATION", "", DisplayOrder = 4, Description = @"
            This option allows you to explicitly specify warehouses that are visible to scanners.<br> 
            If specified, only those warehouses listed will be available.<br>
            If more than one warehouse is specified, separate the warehouses with semicolons.
        ")]
    public string WarehouseVisibility { get; set; }

    [IniAttribute("APPLICATION", "", Description = @"
                Leave it blank to lookup each scanned barcode to see if it is a location barcode and then look for a product barcode.
                Otherwise, to distinguish between scanned location barcodes and product code barcodes, set this option to a regular expression that will match all location barcodes.
                Scanned location barcodes will be verified against the specified regular expression and only accepted if there is a match.
                E.g. If all location barcodes have a common pattern LOC0001 - LOC9999 you would enter the following regular expression: ^LOC[0-9]{4}$
        ")]
    public string LocationMatchPattern { get; set; }

    [IniAttribute("APPLICATION", "", Description = @"
                To distinguish between scanned pallet barcodes and product code barcodes, set this option to a regular expression that will match all pallet barcodes.
                Scanned pallet barcodes will be verified against the specified regular expression and only accepted if there is a match.
                E.g. If all pallet barcodes have a common pattern PL000001 - PL999999 you would enter the following regular expression: ^PL[0-9]{6}$
        ")]
    public string PalletMatchPattern { get; set; }

    /// <summary>
    /// Unlike the location and pallet patterns, this one has a non-empty default. ^00([0-9]{18})$
    /// accepts exactly "00" followed by 18 digits, a 20-character code, and captures the 18 digits.
    /// The CA pattern in the description only illustrates another possible value.
    /// </summary>
    [IniAttribute("APPLICATION", @"^00([0-9]{18})$", Description = @"
                To distinguish between scanned carton barcodes and product code barcodes, set this option to a regular expression that will match all carton barcodes.
                Scanned carton barcodes will be verified against the specified regular expression and only accepted if there is a match.
                E.g. If all carton barcodes have a common pattern CA000001 - CA999999 you would enter the following regular expression: ^CA[0-9]{6}$
        ")]
    public string CartonMatchPattern { get; set; }

    #endregion
    #region Dispatch

    /// <summary>
    /// The section is APPLICATION while SectionTitle is DISPATCH, so this list and the packing list
    /// below are shown under the Dispatch heading but stored with the application keys.
    /// </summary>
    [IniAttribute("APPLICATION", "", SectionTitle = "DISPATCH", Group = "Scanner Prompts", Description = @"
            Sets a list of freight companies that can be picked from the scanner. <br>
            If more than one company is specified, separate the companies with semicolons.

        ")]
    public string FreightCompanyList { get; set; }

    [IniAttribute("APPLICATION", "", SectionTitle = "DISPATCH", Group = "Scanner Prompts", Description = @"
            Sets a list of packing details to be prompted for the operator to enter. <br>
            If more than one packing type is specified, separate the packing details with semicolons. e.g(Pallets,Carton Small,Carton Large,Box) 
        ")]
    public string PackingInfoList { get; set; }

    #endregion
    #region Client

    [IniAttribute("CLIENT", "", IsHidden = true)]
    public string Token { get; set; }

    [IniAttribute("CLIENT", "", Description = @"
                If this setting is left blank, employees from all departments will be listed on the login screen.<br>
                If one or more department names are specified, only employees in those departments will be listed.<br>
                When more than one department name is listed, separate the names with semicolons.<br>
                This setting will be deprecated in future releases. Instead, manage employees via the DrateVex portal.
        ")]
    public string EmployeeDepartments { get; set; }

    [IniAttribute("CLIENT", "", Description = @"
                If this setting is left blank, all employees will be listed on the login screen. If one or more employee names are specified, 
                only those employees will be listed.<br>
                When more than one employee name is listed, separate the names with semicolons.<br>
                This setting will be deprecated in future releases. Instead, manage employees via the DrateVex portal.
        ")]
    public string Employees { get; set; }

    [IniAttribute("CLIENT", "", DisplayOrder = 90, Description = @"
                Sets a website from which the client software updates will be downloaded.<br>
                If left blank, updates will be downloaded from Examplesoft's website. <br>
                This option is required if the client devices are behind a firewall and aren't allowed to make any outgoing requests.
        ")]
    public string UpdateUrl { get; set; }

    /// <summary>
    /// Its default of true agrees with the constructor, which also sets this property to true
    /// before any ini is read.
    /// </summary>
    [IniAttribute("CLIENT", true, IsHidden = true, DisplayName = "Allow Scanning Employee ID", Description = @"
                If this option is ticked, employee ID barcodes can be scanned as well as selected from a list.<br>
                If not ticked, employees are selected from a list.")]
    public bool AllowScanningEmployeeId { get; set; }

    [IniAttribute("CLIENT", false, IsHidden = false, DisplayOrder = 80, DisplayName = "Batch numbers are case insensitive", Description = @"
                If this option is ticked, batch numbers are case in-sensitive.<br>
                If not ticked, batch numbers are case sensitive.")]
    public bool BatchNumbers_IgnoreCase { get; set; }

    [IniAttribute("CLIENT", false, IsHidden = false, DisplayOrder = 81, DisplayName = "Serial numbers are case insensitive", Description = @"
                If this option is ticked, serial numbers are case in-sensitive.<br>
                If not ticked, serial numbers are case sensitive.")]
    public bool SerialNumbers_IgnoreCase { get; set; }

    [IniAttribute("CLIENT", 0, DisplayOrder = 10, Description = @"
                This option controls whether translation (ie editing) is performed on barcodes.<br>
                This option can be set to the following values:<br>
                0 – No translation is performed.<br>
                1 - Regular expression & grouping are performed.<br>
                2 and higher - Customer specific translations are performed.<br>")]
    public int BarcodeTranslation { get; set; }

    [IniAttribute("CLIENT", false, DisplayOrder = 60, Description = @"
                    This option controls how inventory is shown in the View Inventory screen.<br>
                    Ticked – If a location is selected it will show inventory for the selected location, otherwise it will show inventory for all locations.<br>
                    Unticked - Show inventory for all locations.<br>       
                ")]
    public bool ViewLocationInventory { get; set; }

    [IniAttribute("CLIENT", false, DisplayOrder = 70, DisplayName = "Keep Item Details Screen Open When Entering Batch Tracked Items", Description = @"
                    This option controls how the Items Details screen behaves when entering batch tracked items.<br>
                    Ticked – The items details screen will stay open when entering batch tracked items, allowing you enter multiple batches without going back to the order details screen.<br>
                    Unticked - The item details screen will be closed after details have been entered.<br>       
                ")]
    public bool Client_KeepItemDetailsScreenOpenWhenEnteringBatchTrackedItems { get; set; }

    #endregion

    #region Dispatch
    /// <summary>
    /// Warehouse Location option. this decides where to get the starting picking location
    /// </summary>
    [IniAttribute("DISPATCH", "<DEFAULT>", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  This is useful if dispatching only from one location when using Consolidation. <br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Dispatch_Location { get; set; }

    /// <summary>
    /// DisplayOrder values 1, 1.1f and 1.2f rank Show Default Location, Filter Lines and Sort Lines
    /// within the Presentation group. The other modules repeat the same numbers.
    /// </summary>
    [IniAttribute("DISPATCH", "LocationSequence", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Dispatch screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            LocationSequence - sort by next available pick location.<br>
            DefaultLocation - sort by default pick location.<br>
            LineNumber - sort by order line number – that is, in the same way as they have been listed in the delivery order.<br>
            If left blank, the items will be sorted by LocationSequence.
        ")]
    public string Dispatch_SortLines { get; set; }

    /// <summary>
    /// Default "NotCompleted", which is also the behaviour the description gives for a blank value.
    /// </summary>
    [IniAttribute("DISPATCH", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Dispatch screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            Available - Show not completed items with available inventory<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string Dispatch_FilterLines { get; set; }

    /// <summary>
    /// Declared as a string, so besides numbers it can hold the &lt;ALL&gt; token listed in the
    /// description.
    /// </summary>
    [IniAttribute("DISPATCH", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.<br>
        ")]
    public string Dispatch_DefaultQty { get; set; }

    /// <summary>
    /// Dispatch, Sales, ScanPack and Consolidation describe a 0/1/2 scheme for Show Default
    /// Location. Receiving, Put Away, Transfer and Import Costing describe only 0 and 1.
    /// </summary>
    [IniAttribute("DISPATCH", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Default Location", Description = @"
            This options sets how default item location is shown on the scanner. The following options are available:<br>
                0 or blank - Show next available pick location.<br>
                1 - Show default item location.<br>
                2 - Show default item location, if unavailable show the next available pick location.<br>")]
    public int Dispatch_ShowDefaultLocation { get; set; }

    [IniAttribute("DISPATCH", true, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Notes", Description = @"
            If this option is ticked, and a note has been set, the note will be displayed on the scanner when the order is selected.<br>
            If this option is not ticked, messages will not be displayed.
        ")]
    public bool Dispatch_ShowNotes { get; set; }

    /// <summary>
    ///     Dispatch_UpdateInventory option
    /// </summary>
    [IniAttribute("DISPATCH", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Allow to Update Inventory", Description = @"
            If this option is ticked and a user enters or scans more of an item than is shown as available in the inventory, 
            the scanner will prompt the user to adjust the inventory.<br>
            If this option is not ticked, the user will not be allowed to scan or enter more of an item than is shown as available.
         ")]
    public bool Dispatch_UpdateInventory { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("DISPATCH", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)
        ")]
    public bool Dispatch_UseAutoPickForNonserialisedItems { get; set; }

    /// <summary>
    /// Dispatch_GroupPickedLines option
    /// </summary>
    [IniAttribute("DISPATCH", true, IsHidden = true)]
    public bool Dispatch_GroupPickedLines { get; set; }

    /// <summary>
    /// Dispatch_PromptForOrderCompletion option
    /// </summary>
    [IniAttribute("DISPATCH", false, IsHidden = true)]
    public bool Dispatch_PromptForOrderCompletion { get; set; }

    /// <summary>
    /// Dispatch_SplitPickingByCategory option
    /// </summary>
    [IniAttribute("DISPATCH", false, DisplayOrder = 3, Group = "Split Picking",
    DisplayName = "Enable split picking by item category", Description = @"
         Enables splitting dispatch orders to be picked by category. 
        ")]
    public bool Dispatch_SplitPickingByCategory { get; set; }

    /// <summary>
    /// Dispatch_DefaultCategory option
    /// </summary>
    [IniAttribute("DISPATCH", "<<DEFAULT>>", Group = "Split Picking",
    DisplayName = "Name of the default category", Description = @"
            Name of the default category.
        ")]
    public string Dispatch_DefaultCategory { get; set; }

    /// <summary>
    ///     Dispatch_LockOrders option
    /// </summary>
    [IniAttribute("DISPATCH", true, DisplayOrder = 2, DisplayName = "Lock Orders", Group = "Order Options", Description = @"
            If this option is ticked, the scanner will lock the order or category for picking, so if another user tries to pick it, they will get a warning message.
        ")]
    public bool Dispatch_LockOrders { get; set; }

    /// <summary>
    /// Dispatch prompts
    /// </summary>
    [IniAttribute("DISPATCH", "", IsHidden = false, DisplayName = "Scanner Prompts", Group = "Scanner Prompts", Description = @"
            If this option is set, after completing an order on the scanner, a screen will pop up asking for any extra information required. The following prompts are available.<br>
                VOLUME - Prompt to enter the Order Volume<br>
                WEIGHT - Prompt to enter the Order Weight<br>
                CON-NOTE - Prompt for a Consignment Note<br>
                FREIGHT - Prompt for a Freight Company<br>
                PACKING - Prompt for a Packing Information(Pallets/Cartons)<br>
                DELIVERY-NAME - Prompt for the name of the person receiving the Order<br>
                DELIVERY-SIGNATURE - Prompt for the signature of the person receiving the Order<br>
            The information entered at the prompt is then stored against the delivery order. If you need more than one prompt, separate the prompts with semicolons. If a response is mandatory, add an exclamation mark after the prompt(e.g. FREIGHT!).
        ")]
    public string Dispatch_ScannerPrompts { get; set; }

    /// <summary>
    ///     Use carton labels during dispatch
    /// </summary>
    [IniAttribute("DISPATCH", false, Group = "Cartons", DisplayName = "Use Carton Labels", Description = @"
        If this option is ticked, the user is prompted to scan carton labels during dispatch so that there is a list of what each carton contains.
        ", IsHidden = true)]
    public bool Dispatch_UseCartonLabels { get; set; }

    /// <summary>
    /// Packing mode
    /// </summary>
    [IniAttribute("DISPATCH", 0, Group = "Packing (Pack into Pallets / Cartons)", DisplayName = "Packing Mode", Description = @"
            This option allows you to set how to perform packing. <br>
                When set to 0. No packing will be required.<br>
                When set to 1. An operator will be prompted to enter carton number only.<br> 
                When set to 2. An operator will be prompted to enter pallet number followed by the carton number.<br> 
                <i>Please set pallet and carton barcode matching patterns. The packing details will be stored in a custom table associated with a sales order.</i> 
        ", DisplayOrder = 0)]
    public int Dispatch_PackingMode { get; set; }

    /// <summary>
    /// Paired with Dispatch_PackingMode, which Instance may set to 1 when it converts the old
    /// carton-label flag.
    /// </summary>
    [IniAttribute("DISPATCH", 0, Group = "Packing (Pack into Pallets / Cartons)", DisplayName = "Packing Control", Description = @"
            This option allows you to set which orders to be packed. <br>
                When set to 0. Always do packing.<br>
                When set to 1. Prompt for packing.<br> 
                When set to 2. International orders only.<br> 
                When set to 3. International orders only with prompt.<br> 
                <i>This option is used with the <strong>Packing Mode</strong> option, please make sure it is configured too.</i> 
        ", DisplayOrder = 1)]
    public int Dispatch_PackingControl { get; set; }

    /// <summary>
    /// Defaults to false for Dispatch, while the Sales and Consolidation options of the same name
    /// default to true.
    /// </summary>
    [IniAttribute("DISPATCH", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Validate Picks Against Inventory", Description = @"
            If this option is ticked, the scanner program validates that each item is in inventory and prevents the user from picking the item if it isn't.
        ")]
    public bool Dispatch_ValidatePicksAgainstInventory { get; set; }

    [IniAttribute("DISPATCH", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Auto Pick Expiry Date", Description = @"
         If this option is ticked, the scanner program will not prompt for expiry date and will take the oldest available from inventory.
        ")]
    public bool Dispatch_AutoPickExpiryDate { get; set; }

    [IniAttribute("DISPATCH", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Auto Pick Batch Number", Description = @"
         If this option is ticked, the scanner program will not prompt for batch number and will take oldest available from inventory.
        ")]
    public bool Dispatch_AutoPickBatch { get; set; }

    [IniAttribute("DISPATCH", "", Group = "Picking Options", DisplayName = "Restrict Picking From Warehouses", Description = "Warehouses (separated by semicolons) that dispatch picks from; blank uses Warehouse Visibility.")]
    public string Dispatch_RestrictPickingFromWarehouses { get; set; }

    [IniAttribute("DISPATCH", "", Group = "Picking Options", DisplayName = "Split Picking Categories", Description = "Pick categories (separated by semicolons) that split a delivery into separate picks.")]
    public string Dispatch_SplitPickingCategories { get; set; }

    /// <summary>
    /// This option and the next two completion options default to false and have no DisplayOrder.
    /// </summary>
    [IniAttribute("DISPATCH", false, Group = "Picking Options", DisplayName = "Auto Pick Descriptor Lines", Description = "If this option is ticked, descriptor lines are picked when the delivery is complete.")]
    public bool Dispatch_AutoPickDescriptorLines { get; set; }

    [IniAttribute("DISPATCH", false, Group = "Picking Options", DisplayName = "Adjust Delivery Lines", Description = "If this option is ticked, delivery line quantities are adjusted to the picked quantities when the delivery is complete.")]
    public bool Dispatch_AdjustDeliveryLinesTable { get; set; }

    [IniAttribute("DISPATCH", false, Group = "Picking Options", DisplayName = "Mark Order As Shipped", Description = "If this option is ticked, a completely picked delivery is marked as shipped.")]
    public bool Dispatch_MarkOrderAsShipped { get; set; }

    [IniAttribute("DISPATCH", false, DisplayOrder = 0, Group = "Picking Options",
    DisplayName = "Use Smallest Unit Of Measure", Description = @"
         If this option is ticked, the scanner program will default to the smallest unit of measure for the product rather than the default line unit of measure.
        ")]
    public bool Dispatch_UseSmallestUoM { get; set; }

    [IniAttribute("DISPATCH", 0, DisplayOrder = 1, Group = "Presentation",
    DisplayName = "List Display Mode", Description = @"
            This option allows you to set how the dispatch lines are shown on the screen. 
        ")]
    public int Dispatch_ListDisplayMode { get; set; }

    /// <summary>
    /// Hidden, as is Dispatch_UseCartonLabels. The ScanPack option of the same name is not hidden.
    /// </summary>
    [IniAttribute("DISPATCH", false, Group = "Cartons", DisplayName = "Validate Cartons", Description = @"
         If this option is ticked, scanned cartons are validated to make sure they belong to the dispatch order.
        ", IsHidden = true)]
    public bool Dispatch_ValidateCartons { get; set; }

    [IniAttribute("DISPATCH", "", DisplayName = "Exclude Customers", Group = "Order Options", Description = @"
                Allow sales orders for specific customers to be excluded from appearing in Dispatch.<br>
                When more than one customer name is listed, separate the names with semicolons.<br>
                Note that the names are case sensitive and have to be the full name of the customer as shown on the scanner screen.")]
    public string Dispatch_ExcludeCustomers { get; set; }

    /// <summary>
    /// Disable manual entry option
    /// </summary>
    [IniAttribute("DISPATCH", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Disable Manual Entry", Description = @"
                If this option is ticked, the scanner program will not allow items to be manually picked - each item must be picked by scanning it.")]
    public bool Dispatch_DisableManualEntry { get; set; }

    /// <summary>
    /// Group orders option
    /// </summary>
    [IniAttribute("DISPATCH", false, DisplayOrder = 3, Group = "Group Picking",
    DisplayName = "Group Orders by Customer Name", Description = @"
                If this option is ticked, the scanner will group customer's dispatch orders and they will be picked as a single order.")]
    public bool Dispatch_GroupOrders { get; set; }

    /// <summary>
    /// Group order lines option
    /// </summary>
    [IniAttribute("DISPATCH", false, DisplayOrder = 4, Group = "Group Picking",
    DisplayName = "Group Order Lines", Description = @"
                If this option is ticked, the scanner will combine orders lines with the same warehouse, item code and unit of measure and they will be picked as a single line.")]
    public bool Dispatch_GroupOrderLines { get; set; }

    /// <summary>
    /// Dispatch_PickAndStoreAllowPartialProcessing option
    /// </summary>
    [IniAttribute("DISPATCH", false, Group = "Pick and Store",
    DisplayName = "Pick And Store - Allow partial processing of orders", Description = @"
                If this option is ticked, the scanner will allow an operator to partially process order, otherwise the order has to be fully picked before processing.")]
    public bool Dispatch_PickAndStoreAllowPartialProcessing { get; set; }

    #endregion
    #region Sales
    /// <summary>
    /// Warehouse Location option. this decides where to get the starting picking location
    /// </summary>
    [IniAttribute("SALES", "<DEFAULT>", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  This is useful if dispatching only from one location when using Consolidation. <br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Sales_Location { get; set; }

    /// <summary>
    /// Unlike the Dispatch default quantity, the Sales description lists no &lt;ALL&gt; token.
    /// </summary>
    [IniAttribute("SALES", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        ")]
    public string Sales_DefaultQty { get; set; }

    [IniAttribute("SALES", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Default Location", Description = @"
            This options sets how default item location is shown on the scanner. The following options are available:<br>
                0 or blank - Show next available pick location.<br>
                1 - Show default item location.<br>
                2 - Show default item location, if unavailable show the next available pick location.<br>")]
    public int Sales_ShowDefaultLocation { get; set; }

    /// <summary>
    ///     Sales_UpdateInventory option
    /// </summary>
    [IniAttribute("SALES", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Allow to Update Inventory", Description = @"
            If this option is ticked and a user enters or scans more of an item than is shown as available in the inventory, 
            the scanner will prompt the user to adjust the inventory.<br>
            If this option is not ticked, the user will not be allowed to scan or enter more of an item than is shown as available.
         ")]
    public bool Sales_UpdateInventory { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("SALES", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)
        ")]
    public bool Sales_UseAutoPickForNonserialisedItems { get; set; }

    /// <summary>
    /// Sales_SpecifyOrederNote option
    /// </summary>
    [IniAttribute("SALES", "Created by DrateVex", IsHidden = false, Group = "Order Creation", 
      DisplayName = "Include a sales order note", Description = @"
            You can specify a custom sales order note when created from DrateVex.")]
    public string Sales_SpecifyOrederNote { get; set; }

    /// <summary>
    ///     Sales_CreateDeliveryOrder option
    /// </summary>
    [IniAttribute("SALES", true, DisplayOrder = 0, Group = "Order Creation", DisplayName = "Create a delivery order.", Description = @"
            If this option is ticked, DrateVex will create automatically create a delivery order.<br>
        ")]
    public bool Sales_CreateDeliveryOrder { get; set; }

    /// <summary>
    /// Sales prompts
    /// </summary>
    [IniAttribute("SALES", "", IsHidden = false, DisplayName = "Scanner Prompts", Group = "Scanner Prompts", Description = @"
            If this option is set, after completing an order on the scanner, a screen will pop up asking for any extra information required. The following prompts are available.<br>
                VOLUME - Prompt to enter the Order Volume<br>
                WEIGHT - Prompt to enter the Order Weight<br>
                CON-NOTE - Prompt for a Consignment Note<br>
                FREIGHT - Prompt for a Freight Company<br>
				PACKING - Prompt for a Packing Information(Pallets/Cartons)<br>
				CUSTOMER-ORDER - Prompt for a Customer's Order Number<br>
                CUSTOM-ENTRY - Prompt for a Custom Entry. The custom entry title can be specified in the Custom Entry Title option<br>
                DELIVERY-NAME - Prompt for the name of the person receiving the Order<br>
                DELIVERY-SIGNATURE - Prompt for the signature of the person receiving the Order<br>
            The information entered at the prompt is then stored against the delivery order. If you need more than one prompt, separate the prompts with semicolons. If a response is mandatory, add an exclamation mark after the prompt(e.g. FREIGHT!).
        ")]
    public string Sales_ScannerPrompts { get; set; }

    [IniAttribute("SALES", "Enter a custom value(please change me).", DisplayName = "Custom Entry Title", IsHidden = false, Group = "Custom Entry",
    Description = @"
            You can specify a custom prompt to be entered by an operator at the end of sales order picking.", DisplayOrder = 1)]
    public string Sales_CustomEntryTitle { get; set; }

    [IniAttribute("SALES", "Enter a regular expression to validate custom entry.",
    DisplayName = "Custom Entry Validation", IsHidden = false, Group = "Custom Entry", Description = @"
            You can specify a regular expression to validate custom entry.", DisplayOrder = 2)]
    public string Sales_CustomEntryValidation { get; set; }

    /// <summary>
    /// Sales_ValidatePicksAgainstInventory option
    /// </summary>
    [IniAttribute("SALES", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Validate Picks Against Inventory", Description = @"
            If this option is ticked, the scanner program validates that each item is in inventory and prevents the user from picking the item if it isn't.
        ")]
    public bool Sales_ValidatePicksAgainstInventory { get; set; }

    /// <summary>
    /// Sales_UseSmallestUoM option
    /// </summary>
    [IniAttribute("SALES", false, DisplayOrder = 0, Group = "Picking Options",
    DisplayName = "Use Smallest Unit Of Measure", Description = @"
         If this option is ticked, the scanner program will default to the smallest unit of measure for the product rather than the default line unit of measure.
        ")]
    public bool Sales_UseSmallestUoM { get; set; }

    [IniAttribute("SALES", 0, DisplayOrder = 1, Group = "Presentation",
    DisplayName = "List Display Mode", Description = @"
            This option allows you to set how the dispatch lines are shown on the screen. Currently only one mode [mode 0] is supported.
        ")]
    public int Sales_ListDisplayMode { get; set; }

    /// <summary>
    /// Disable manual entry option
    /// </summary>
    [IniAttribute("SALES", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Disable Manual Entry", Description = @"
                If this option is ticked, the scanner program will not allow items to be manually picked - each item must be picked by scanning it.")]
    public bool Sales_DisableManualEntry { get; set; }

    #endregion
    #region Replenish
    /// <summary>
    /// Warehouse Location option. this decides where to get the starting picking location
    /// </summary>
    [IniAttribute("REPLENISH", "<ORDER>", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  This is useful if dispatching only from one location when using Consolidation. <br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Replenish_Location { get; set; }

    /// <summary>
    /// Replenish sorts by LocationSequence by default. Replenish_Location above defaults to
    /// &lt;ORDER&gt;, whereas Dispatch, Sales and ScanPack default their location to
    /// &lt;DEFAULT&gt;.
    /// </summary>
    [IniAttribute("REPLENISH", "LocationSequence", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Replenish screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            LocationSequence - sort by next available pick location.<br>
            If left blank, the items will be sorted by LocationSequence.
        ")]
    public string Replenish_SortLines { get; set; }

    [IniAttribute("REPLENISH", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Replenish screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string Replenish_FilterLines { get; set; }

    [IniAttribute("REPLENISH", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.<br>
        ")]
    public string Replenish_DefaultQty { get; set; }

    /// <summary>
    /// Replenish auto-pick for batch and expiry both default to false, matching the Dispatch
    /// defaults.
    /// </summary>
    [IniAttribute("REPLENISH", false, Group = "Picking Options", DisplayName = "Auto Pick Batch Number", Description = "If this option is ticked, the batch number is taken from the oldest stock at the location.")]
    public bool Replenish_AutoPickBatch { get; set; }

    [IniAttribute("REPLENISH", false, Group = "Picking Options", DisplayName = "Auto Pick Expiry Date", Description = "If this option is ticked, the expiry date is taken from the oldest stock at the location.")]
    public bool Replenish_AutoPickExpiryDate { get; set; }
    #endregion

    #region Scan & Pack
    /// <summary>
    /// Warehouse Location option. this decides where to startwith the scanpacking
    /// </summary>
    [IniAttribute("SCANPACK", "<DEFAULT>", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  This is useful if scanpack only from one location when using Consolidation. <br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string ScanPack_Location { get; set; }

    [IniAttribute("SCANPACK", "LocationSequence", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Scan Pack screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            LocationSequence - sort by next available pick location.<br>
            DefaultLocation - sort by default pick location.<br>
            LineNumber - sort by order line number – that is, in the same way as they have been listed in the delivery order.<br>
            If left blank, the items will be sorted by LocationSequence.
        ")]
    public string ScanPack_SortLines { get; set; }

    [IniAttribute("SCANPACK", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Scan Pack screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            Available - Show not completed items with available inventory<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string ScanPack_FilterLines { get; set; }

    [IniAttribute("SCANPACK", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.<br>
        ")]
    public string ScanPack_DefaultQty { get; set; }

    [IniAttribute("SCANPACK", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Default Location", Description = @"
            This options sets how default item location is shown on the scanner. The following options are available:<br>
                0 or blank - Show next available pick location.<br>
                1 - Show default item location.<br>
                2 - Show default item location, if unavailable show the next available pick location.<br>")]
    public int ScanPack_ShowDefaultLocation { get; set; }

    [IniAttribute("SCANPACK", true, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Notes", Description = @"
            If this option is ticked, and a note has been set, the note will be displayed on the scanner when the order is selected.<br>
            If this option is not ticked, messages will not be displayed.
        ")]
    public bool ScanPack_ShowNotes { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("SCANPACK", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Scan pick non-serialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)<br>
        ")]
    public bool ScanPack_UseAutoPickForNonserialisedItems { get; set; }

    /// <summary>
    /// ScanPack prompts
    /// </summary>
    [IniAttribute("SCANPACK", "", IsHidden = false, Group = "Scanner Prompts", DisplayName = "Scanner Prompts", Description = @"
            If this option is set, after completing an order on the scanner, a screen will pop up asking for any extra information required, the following prompts are available.<br>
                VOLUME - Prompt to enter the Order Volume<br>
                WEIGHT - Prompt to enter the Order Weight<br>
                CON-NOTE - Prompt for a Consignment Note<br>
                FREIGHT - Prompt for a Freight Company<br>
                PACKING - Prompt for a Packing Information(Pallets/Cartons)<br>
            This information is then stored against the delivery order. If more than one prompt is listed, separate the prompts with semicolons.<br> 
        ")]
    public string ScanPack_ScannerPrompts { get; set; }

    /// <summary>
    ///     Print carton labels during scanpacking
    /// </summary>
    [IniAttribute("SCANPACK", false, Group = "Cartons", DisplayName = "Print Carton Labels", Description = @"
        If this option is ticked, the user is prompted to print carton labels before starting ScanPack.
        ")]
    public bool ScanPack_PrintCartonLabels { get; set; }

    /// <summary>
    ///     Use carton labels during scanpacking
    /// </summary>
    [IniAttribute("SCANPACK", false, Group = "Cartons", DisplayName = "Use Carton Labels", Description = @"
        If this option is ticked, the user is prompted to scan carton labels during ScanPack so that there is a list of what each carton contains.
        ")]
    public bool ScanPack_UseCartonLabels { get; set; }

    /// <summary>
    /// Defaults to false and has no Group, unlike the carton options around it.
    /// </summary>
    [IniAttribute("SCANPACK", false, DisplayName = "Mark Order As Shipped", Description = "If this option is ticked, the delivery is marked as shipped after each ScanPack upload, whether or not it is completely packed.")]
    public bool ScanPack_MarkOrderAsShipped { get; set; }

    [IniAttribute("SCANPACK", false, Group = "Cartons", DisplayName = "Validate Cartons", Description = @"
         If this option is ticked, scanned cartons are validated to make sure they belong to the dispatch order.
        ")]
    public bool ScanPack_ValidateCartons { get; set; }
    #endregion

    #region Consolidation
    /// <summary>
    /// Consolidation destination location
    /// </summary>
    [IniAttribute("CONSOLIDATION", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Destination Location", Description = @"
         If this option is left blank, the user must enter a destination consolidation location.<br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Consolidation_Dst_Location { get; set; }

    /// <summary>
    /// Warehouse Location option. this decides where from to start consolidating
    /// </summary>
    [IniAttribute("CONSOLIDATION", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  <br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Consolidation_Location { get; set; }

    /// <summary>
    /// Defaults to true, the same as the Sales option and the opposite of the Dispatch option.
    /// </summary>
    [IniAttribute("CONSOLIDATION", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Validate Against Inventory", Description = @"
            If this option is ticked, the scanner program validates that each item is in inventory and prevents the user from picking the item if it isn't.
        ")]
    public bool Consolidation_ValidatePicksAgainstInventory { get; set; }

    [IniAttribute("CONSOLIDATION", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.<br>
        ")]
    public string Consolidation_DefaultQty { get; set; }

    [IniAttribute("CONSOLIDATION", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Default Location", Description = @"
            This options sets how default item location is shown on the scanner. The following options are available:<br>
                0 or blank - Show next available pick location.<br>
                1 - Show default item location.<br>
                2 - Show default item location, if unavailable show the next available pick location.<br>")]
    public int Consolidation_ShowDefaultLocation { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("CONSOLIDATION", true, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)
        ")]
    public bool Consolidation_UseAutoPickForNonserialisedItems { get; set; }

    /// <summary>
    /// Exclude inventory held in consolidation and pick-face locations. 
    /// </summary>
    [IniAttribute("CONSOLIDATION", true, DisplayOrder = 3, Group = "Picking Options",
    DisplayName = "Exclude inventory already in consolidation and pick-face locations.", Description = @"
          If this option is ticked, DrateVex will exclude inventory already in pick-face and consolidation locations.
        ")]
    public bool Consolidation_Exclude_Inventory_PickFace { get; set; }

    /// <summary>
    /// Consolidation sort order
    /// </summary>
    [IniAttribute("CONSOLIDATION", "LocationSequence", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Consolidation screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            LocationSequence - sort by next available pick location.<br>
            DefaultLocation - sort by default pick location.<br>
            If left blank, the items will be sorted by LocationSequence.
        ")]
    public string Consolidation_SortLines { get; set; }

    [IniAttribute("CONSOLIDATION", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Consolidation screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            Available - Show not completed items with available inventory<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string Consolidation_FilterLines { get; set; }

    [IniAttribute("CONSOLIDATION", 0, DisplayOrder = 1, Group = "Presentation",
    DisplayName = "List Display Mode", Description = @"
            This option allows you to set how the consolidation lines are shown on the screen. Currently only one mode [mode 0] is supported.
        ")]
    public int Consolidation_ListDisplayMode { get; set; }

    /// <summary>
    /// Default 1, the prompting mode of the 0/1/2 scale; the receiving over-receive and stocktake
    /// over-count modes share it.
    /// </summary>
    [IniAttribute("CONSOLIDATION", 1, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Allow Over Pick", Description = @"
            This option sets how the over picking is handled by a scanner during consolidation. The following options are available:<br>
                0 - Don't allow over picking.<br>
                1 - Prompt user and let them decide what to do.<br>
                2 - Allow over picking.<br>
        ")]
    public int Consolidation_AllowOverpick { get; set; }

    /// <summary>
    /// Hidden integer with the same 0/1/2 meaning as the over-pick scale. CanPrint does not read
    /// it; consolidation labels depend on Consolidation_PrintOptions.
    /// </summary>
    [IniAttribute("CONSOLIDATION", 0, Group = "Printing Options", IsHidden = true, DisplayName = "Print SSCC Labels Before Consolidation",
    Description = @"
            This option allows you to print labels for consolidated items. The following options are available:<br>
                0 - Don't print labels.<br>
                1 - Prompt user and let them decide what to do.<br>
                2 - Always print labels.<br>
        ")]
    public int Consolidation_PrintSSCCLabelsBeforeConsolidation { get; set; }

    /// <summary>
    /// Defaults to true, so consolidation across warehouses is allowed by default, whereas
    /// Transfer_Between_Warehouses defaults to false.
    /// </summary>
    [IniAttribute("CONSOLIDATION", true, Group = "Other Options", DisplayName = "Consolidate Across Warehouses", Description = @"
        When this option is ticked, the terminal will allow items to be consolidated across warehouses.<br>
        If this option is not ticked consolidation is allowed only within a single warehouse.
")]
    public bool Consolidation_Between_Warehouses { get; set; }


    #endregion

    #region Receive
    /// <summary>
    /// Warehouse Location option. this decides where to start the receiving from
    /// </summary>
    [IniAttribute("RECEIVING", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  This is useful if transferring only from one location when using PutAway. <br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Receiving_Location { get; set; }

    /// <summary>
    /// Receive into pallets option
    /// </summary>
    [IniAttribute("RECEIVING", false, IsHidden = true)]
    public bool Receiving_IntoPallets { get; set; }

    /// <summary>
    /// Receiving sorts by LineNumber by default, Put Away by LineCode and Transfer by ItemCode.
    /// </summary>
    [IniAttribute("RECEIVING", "LineNumber", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Receiving screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            DefaultLocation - sort by default receiving location<br>
            LineNumber - sort by order line number – that is, in the same way as they have been listed in the delivery order.<br>
            If left blank, the items will be sorted by LineNumber.
        ")]
    public string Receive_SortLines { get; set; }

    [IniAttribute("RECEIVING", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Receiving screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string Receive_FilterLines { get; set; }

    [IniAttribute("RECEIVING", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.<br>
        ")]
    public string Receive_DefaultQty { get; set; }

    [IniAttribute("RECEIVING", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Default Location", Description = @"
                This options sets how default location is shown. The following options are available:<br>
                0 or blank - Don't show default item location.<br>
                1 - Show default item location.<br>
                ")]
    public int Receive_ShowDefaultLocation { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("RECEIVING", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically receive a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)
        ")]
    public bool Receive_UseAutoPickForNonserialisedItems { get; set; }

    [IniAttribute("RECEIVING", 0, DisplayOrder = 1, Group = "Presentation",
    DisplayName = "Display Mode", Description = @"
            This option allows you to set how the receive lines are shown on the screen. Currently only one mode [mode 0] is supported.
        ")]
    public int Receive_ListDisplayMode { get; set; }

    /// <summary>
    /// Default 1 prompts the user on over-receiving. Import Costing has a matching key with the
    /// same default.
    /// </summary>
    [IniAttribute("RECEIVING", 1, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Over Receiving Mode", Description = @"
            This option sets how the over receiving is handled by a scanner during receiving. The following options are available:<br>
                0 - Don't allow over receiving.<br>
                1 - Prompt user and let them decide what to do.<br>
                2 - Allow over receiving.<br>
        ")]
    public int Receive_OverPickMode { get; set; }

    /// <summary>
    /// Group lines by item code option
    /// </summary>
    [IniAttribute("RECEIVING", false, Group = "Picking Options", IsHidden = false,
    DisplayName = "Group Order Lines By Item Code", Description = @"
             If this option is ticked, the scanner will group order lines by item code, allowing to pick multiple lines withe the same item code at the same time.
        ")]
    public bool Receive_GroupLinesByItemCode { get; set; }

    /// <summary>
    /// 0 leaves batch numbers empty, 1 and 2 pick one of the two generation schemes listed. Import
    /// Costing has a key with the same name and scale.
    /// </summary>
    [IniAttribute("RECEIVING", 0, Group = "Picking Options", IsHidden = false,
    DisplayName = "Auto Populate Batch Numbers", Description = @"
             When this option is set the device will automatically populate batch numbers, the following options are currently available<br/>
                0 or blank - Don't populate batch numbers.<br>
                1 - Use combination of an order number, line number + counter.<br>
                2 - Use current date in yymmdd format.<br>
        ")]
    public int Receive_AutoPopulateBatchBumbers { get; set; }

    [IniAttribute("RECEIVING", false, Group = "Scanner Prompts", IsHidden = false,
    DisplayName = "Prompt Before Submitting Completed Orders", Description = @"
            This option allows to prompt the user before submitting a completed order.
        ")]
    public bool Receive_PromptBeforeSubmit { get; set; }

    [IniAttribute("RECEIVING", "", Group = "Order Options", DisplayName = "Exclude Suppliers", Description = @"
                Allow purchase orders for specific supplier to be excluded from appearing in Receiving.<br>
                When more than one supplier name is listed, separate the names with semicolons.<br>
                Note that the names are case sensitive and have to be the full name of the supplier as shown on the scanner screen.")]
    public string Receive_ExcludeSuppliers { get; set; }

    /// <summary>
    /// Hidden flag. CanPrint does not read it; receiving labels depend on Receive_PrintOptions.
    /// </summary>
    [IniAttribute("RECEIVING", false, Group = "Printing Options", IsHidden = true, DisplayName = "Print Labels", Description = @"
            This option allows you to print labels for received items.
        ")]
    public bool Receive_PrintLabels { get; set; }

    [IniAttribute("RECEIVING", "", IsHidden = false, DisplayName = "Scanner Prompts", Group = "Scanner Prompts", Description = @"
            If this option is set, after completing an order on the scanner, a screen will pop up asking for any extra information required. The following prompt is available.<br>
                SUPPLIER_REFERENCE - Prompt to enter the Supplier's Reference<br>
            The information entered at the prompt is then stored against the delivery order. If you need more than one prompt, separate the prompts with semicolons. If a response is mandatory, add an exclamation mark after the prompt(e.g.  SUPPLIER_REFERENCE!).
        ")]
    public string Receive_ScannerPrompts { get; set; }

    #endregion Receive     

    #region PutAway
    /// <summary>
    /// Warehouse Location option. this decides where to start the putaway from
    /// </summary>
    [IniAttribute("PUTAWAY", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Source Location", Description = @"
         If this option is left blank, the user must enter a source warehouse location from where items are being put away.<br>
         You can set this item to any specific warehouse location. If used with Receiving the PutAway Source Location should match with the Receiving Location.
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string PutAway_Src_Location { get; set; }

    /// <summary>
    /// Put Away has both a source location and this per-item location, each defaulting to blank.
    /// </summary>
    [IniAttribute("PUTAWAY", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string PutAway_Location { get; set; }

    /// <summary>
    /// Default "LineCode", which the description treats the same as ItemCode.
    /// </summary>
    [IniAttribute("PUTAWAY", "LineCode", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Put Away screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            DefaultLocation - sort by default receiving location<br>
            If left blank, the items will be sorted by ItemCode.
        ")]
    public string PutAway_SortLines { get; set; }

    [IniAttribute("PUTAWAY", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Put Away screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string PutAway_FilterLines { get; set; }

    [IniAttribute("PUTAWAY", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.<br>
        ")]
    public string PutAway_DefaultQty { get; set; }

    [IniAttribute("PUTAWAY", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Default Location", Description = @"
            This options sets how default item location is shown on the scanner. The following options are available:<br>
                0 or blank - Don't show default item location.<br>
                1 - Show default item location.<br>
                ")]
    public int PutAway_ShowDefaultLocation { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("PUTAWAY", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)
        ")]
    public bool PutAway_UseAutoPickForNonserialisedItems { get; set; }

    [IniAttribute("PUTAWAY", 0, DisplayOrder = 1, Group = "Presentation",
    DisplayName = "List Display Mode", Description = @"
            This option allows you to set how the put away lines are shown on the screen. Currently only one mode [mode 0] is supported.
        ")]
    public int PutAway_ListDisplayMode { get; set; }

    #endregion

    #region Transfer
    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("TRANSFER", true, DisplayOrder = 0, Group = "Pick Options", DisplayName = "Pick - Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)<br>
        ")]
    public bool Transfer_Src_UseAutoPickForNonserialisedItems { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("TRANSFER", true, DisplayOrder = 1, Group = "Put Options", DisplayName = "Put - Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)<br>
        ")]
    public bool Transfer_Dst_UseAutoPickForNonserialisedItems { get; set; }

    /// <summary>
    /// Warehouse Location option. Source location to transfer from.
    /// </summary>
    [IniAttribute("TRANSFER", "", Group = "Pick Options", DisplayName = "Transfer Source Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Transfer_Src_Location { get; set; }

    /// <summary>
    /// Defaults to false, so the check is off unless enabled.
    /// </summary>
    [IniAttribute("TRANSFER", false, DisplayName = "Prevent Negative Quantity", Description = "If this option is ticked, a transfer that would take a location's stock below zero is refused.")]
    public bool Transfer_PreventNegativeQuantity { get; set; }

    /// <summary>
    /// Warehouse Location option. Destination location to transfer to.
    /// </summary>
    [IniAttribute("TRANSFER", "", Group = "Put Options", DisplayName = "Transfer Destination Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Transfer_Dst_Location { get; set; }

    [IniAttribute("TRANSFER", "ItemCode", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Transfer screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            DefaultLocation - sort by default issuing location<br>
            LineNumber - sort by order line number – that is, in the same way as they have been listed in the delivery order.<br>
            If left blank, the items will be sorted by ItemCode.
        ")]
    public string Transfer_SortLines { get; set; }

    [IniAttribute("TRANSFER", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Transfer screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string Transfer_FilterLines { get; set; }

    /// <summary>
    /// The pick-side default quantity lists no &lt;ALL&gt; token, while the put-side key below
    /// does.
    /// </summary>
    [IniAttribute("TRANSFER", "", Group = "Pick Options", DisplayName = "Pick - Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.
        1 or any number – the specified quantity is automatically entered.
        ")]
    public string Transfer_Src_DefaultQty { get; set; }

    [IniAttribute("TRANSFER", "", Group = "Put Options", DisplayName = "Put - Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.
        1 or any number – the specified quantity is automatically entered.
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.
        ")]
    public string Transfer_Dst_DefaultQty { get; set; }

    [IniAttribute("TRANSFER", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Put - Show Default Location", Description = @"
            This options sets how default item location is shown on the scanner. The following options are available:<br>
                0 or blank - Don't show default item location.<br>
                1 - Show default item location.<br>
                ")]
    public int Transfer_Dst_ShowDefaultLocation { get; set; }

    /// <summary>
    /// Defaults to false, so transfers stay within the source warehouse unless enabled.
    /// </summary>
    [IniAttribute("TRANSFER", false, Group = "Other Options", DisplayName = "Transfer Between Warehouses", Description = @"
        When this option is ticked, the terminal will allow items to be transfered between warehouses.<br>
        If this option is not ticked item transfers are only allowed between bins within a source warehouse.
")]
    public bool Transfer_Between_Warehouses { get; set; }

    /// <summary>
    /// Same 0/1/2 reference scale as StockAdjust_AddReference, both defaulting to 0 (no prompt).
    /// </summary>
    [IniAttribute("TRANSFER", 0, DisplayOrder = 3, Group = "Other Options", DisplayName = "Add Reference", Description = @"
            This option sets how the prompt for an additional reference is handled by a scanner during transfer. The following options are available:<br>
                0 - Don't prompt for an additional reference.<br>
                1 - Prompt for an additional reference, but it is not required.<br>
                2 - An additional reference has to be entered.<br>
        ")]
    public int Transfer_AddReference { get; set; }
    #endregion

    #region Stock Adjust
    /// <summary>
    /// Warehouse Location option. this decides where to get the starting picking location
    /// </summary>
    [IniAttribute("STOCKADJUST", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
              Otherwise, you can set this item to any specific warehouse location.  
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string StockAdjust_Location { get; set; }

    [IniAttribute("STOCKADJUST", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        ")]
    public string StockAdjust_DefaultQty { get; set; }

    /// <summary>
    /// Defaults to false, so negative quantities are refused unless enabled.
    /// </summary>
    [IniAttribute("STOCKADJUST", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Allow Negative Quantity", Description = @"
            If this item is ticked the scanner will allow entering negative quantity, allowing user to write off stock. 
        ")]
    public bool StockAdjust_AllowNegativeQty { get; set; }

    [IniAttribute("STOCKADJUST", 0, Group = "Other Options", DisplayName = "Add Reference", Description = @"
            This option sets how the prompt for an additional reference is handled by a scanner during stock adjust. The following options are available:<br>
                0 - Don't prompt for an additional reference.<br>
                1 - Prompt for an additional reference, but it is not required.<br>
                2 - An additional reference has to be entered.<br>
        ")]
    public int StockAdjust_AddReference { get; set; }

    #endregion

    #region Stocktake
    /// <summary>
    /// Warehouse Location option. this decides where to get the starting picking location
    /// </summary>
    [IniAttribute("STOCKTAKE", "<DEFAULT>", DisplayOrder = 0, DisplayName = "Location", Group = "Picking Options", Description = @"
         If this option is left blank, the user must enter a stocktake location.<br>
            Otherwise, you can set this item to any specific warehouse location.  
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string Stocktake_Location { get; set; }

    [IniAttribute("STOCKTAKE", "", DisplayOrder = 0, DisplayName = "Default Quantity", Group = "Picking Options", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        ")]
    public string Stocktake_DefaultQty { get; set; }

    [IniAttribute("STOCKTAKE", true, DisplayOrder = 0, DisplayName = "Scan pick non serialised items", Group = "Picking Options", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically pick a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)<br>
        ")]
    public bool Stocktake_UseAutoPickForNonserialisedItems { get; set; }

    [IniAttribute("STOCKTAKE", false, DisplayOrder = 0, DisplayName = "Use Smallest Unit Of Measure", Group = "Picking Options", Description = @"
         If this option is ticked, the scanner program will default to the smallest unit of measure for the product rather than the default item unit of measure.
        ")]
    public bool Stocktake_UseSmallestUoM { get; set; }

    /// <summary>
    /// Default is blank; NoSort is an explicit value distinct from blank.
    /// </summary>
    [IniAttribute("STOCKTAKE", "", DisplayName = "Sort Lines", DisplayOrder = 1, Group = "Presentation", Description = @"
            This option sets how items are sorted on the Stocktake screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            NoSort - no sorting will be performed
        ")]
    public string Stocktake_SortLines { get; set; }

    /// <summary>
    /// Hidden, with only mode 0 described.
    /// </summary>
    [IniAttribute("STOCKTAKE", 0, IsHidden = true, DisplayName = "List Display Mode", DisplayOrder = 1, Group = "Presentation",
    Description = @"
            This option allows you to set how the stocktake lines are shown on the screen. Currently only one mode [mode 0] is supported.
        ")]
    public int Stocktake_ListDisplayMode { get; set; }


    [IniAttribute("STOCKTAKE", 1, DisplayOrder = 0, DisplayName = "Allow Over Counting", Group = "Picking Options", Description = @"
              This option sets how the over counting is handled by a scanner during stocktake. The following options are available:<br>
                0 - Don't allow over counting.<br>
                1 - Prompt user and let them decide what to do.<br>
                2 - Allow over counting.<br>
        ")]
    public int Stocktake_AllowOverpick { get; set; }

    /// <summary>
    /// Default 1 prompts before counting an item that is not in the stocktake list.
    /// </summary>
    [IniAttribute("STOCKTAKE", 1, DisplayOrder = 0, DisplayName = "Allow counting of items not in stocktake list", Group = "Picking Options",
    Description = @"
              This option sets how items not in the stocktake list are handled during stocktake. The following options are available:<br>
                0 - Count only items in the stocktake list.<br>
                1 - Prompt user and let them decide what to do.<br>
                2 - Allow items not in the stocktake list to be counted.<br>
        ")]
    public int Stocktake_AllowCountItemsNotInInventory { get; set; }
    #endregion Stocktake

    #region Import Costing

    [IniAttribute("IMPORTCOSTING", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Default Quantity", Description = @"
        When item is selected or scanned, this option sets the quantity to assign in the Quantity field (only for non-serialised items).<br>
        This option can be set to the following values:<br>
        0 - the quantity must be manually entered.<br>
        1 or any number – the specified quantity is automatically entered.<br>
        &lt;ALL&gt; - When a user scans an item, the entire quantity for the item will be picked.<br>
        ")]
    public string ImportCosting_DefaultQty { get; set; }

    [IniAttribute("IMPORTCOSTING", 0, DisplayOrder = 1, Group = "Presentation", DisplayName = "Show Default Location", Description = @"
            This options sets how default item location is shown on the scanner. The following options are available:<br>
                0 or blank - Don't show default item location.<br>
                1 - Show default item location.<br>
                ")]
    public int ImportCosting_ShowDefaultLocation { get; set; }

    /// <summary>
    /// Use automatic pick non serialised items option
    /// </summary>
    [IniAttribute("IMPORTCOSTING", false, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Scan pick for nonserialised items", Description = @"
            If this option is ticked, it allows the user to scan an item and automatically receive a quantity of 1, if the following conditions are met:<br>
            •	The item is a non-serialised item.<br>
            •	The default quantity is set to 1 or more.<br>
            •	The item does not need any extra attributes to be entered (for example: expiry date, batch, colour, revision, size, grade, etc.)
        ")]
    public bool ImportCosting_UseAutoPickForNonserialisedItems { get; set; }

    [IniAttribute("IMPORTCOSTING", 0, DisplayOrder = 1, Group = "Presentation",
    DisplayName = "Display Mode", Description = @"
            This option allows you to set how the receive lines are shown on the screen. Currently only one mode [mode 0] is supported.
        ")]
    public int ImportCosting_ListDisplayMode { get; set; }

    /// <summary>
    /// Import Costing has its own location setting; Receiving_Location does not apply here.
    /// </summary>
    [IniAttribute("IMPORTCOSTING", "", DisplayOrder = 0, Group = "Picking Options", DisplayName = "Location", Description = @"
         If this option is left blank, the user must enter a warehouse location for each item scanned.<br>
         If set to &lt;DEFAULT&gt;, the default warehouse location will be used for the current item.<br>
         If set to &lt;ORDER&gt;, the user will be prompted to enter their current location, and subsequent items scanned will use that same location.<br>
            Otherwise, you can set this item to any specific warehouse location.  This is useful if transferring only from one location when using PutAway. <br>
         The value is set in the following format: Location Code or Warehouse Code:Location Code
        ")]
    public string ImportCosting_Location { get; set; }

    [IniAttribute("IMPORTCOSTING", "LineNumber", DisplayOrder = 1.2f, Group = "Presentation", DisplayName = "Sort Lines", Description = @"
            This option sets how items are sorted on the Import Costing screen.  This option can be set to the following values:<br>
            ItemCode or LineCode - sort by item code (alphabetically).<br>
            Description - sort by item description<br>           
            RequiredQty - sort by required quantity<br>
            DefaultLocation - sort by default receiving location<br>
            LineNumber - sort by order line number – that is, in the same way as they have been listed in the delivery order.<br>
            If left blank, the items will be sorted by LineNumber.
        ")]
    public string ImportCosting_SortLines { get; set; }

    [IniAttribute("IMPORTCOSTING", "NotCompleted", DisplayOrder = 1.1f, Group = "Presentation", DisplayName = "Filter Lines", Description = @"
            This option sets how items are shown on the Import Costing screen.  This option can be set to the following values:<br>
            NotCompleted - Show only not completed items<br>           
            ShowAll - Show all items completed and not completed.<br>
            If left blank, the not completed items will be shown.
        ")]
    public string ImportCosting_FilterLines { get; set; }

    /// <summary>
    /// Import Costing repeats the receiving over-receive scale with the same default of 1.
    /// </summary>
    [IniAttribute("IMPORTCOSTING", 1, DisplayOrder = 0, Group = "Picking Options", DisplayName = "Over Receiving Mode", Description = @"
            This option sets how the over receiving is handled by a scanner during receiving. The following options are available:<br>
                0 - Don't allow over receiving.<br>
                1 - Prompt user and let them decide what to do.<br>
                2 - Allow over receiving.<br>
        ")]
    public int ImportCosting_OverPickMode { get; set; }

    /// <summary>
    /// Group lines by item code option
    /// </summary>
    [IniAttribute("IMPORTCOSTING", false, Group = "Picking Options", IsHidden = false,
    DisplayName = "Group Order Lines By Item Code", Description = @"
             If this option is ticked, the scanner will group order lines by item code, allowing to pick multiple lines withe the same item code at the same time.
        ")]
    public bool ImportCosting_GroupLinesByItemCode { get; set; }

    [IniAttribute("IMPORTCOSTING", 0, Group = "Picking Options", IsHidden = false,
    DisplayName = "Auto Populate Batch Numbers", Description = @"
             When this option is set the device will automatically populate batch numbers, the following options are currently available<br/>
                0 or blank - Don't populate batch numbers.<br>
                1 - Use combination of an order number, line number + counter.<br>
                2 - Use current date in yymmdd format.<br>
        ")]
    public int ImportCosting_AutoPopulateBatchBumbers { get; set; }

    #endregion

    #region Printing

    [IniAttribute("PRINTING", 0, DisplayOrder = 2, DisplayName = "GS1 Company Prefix", Description = @"
            Specify GS1 Company Prefix used to generate SSCC(Serial Shipping Container Code) labels.
        ")]
    public string SSCC_CompanyPrefix { get; set; }

    /// <summary>
    /// CanPrint reads this string with ContainsOption: "1" is PRINT_BEFORE and "2" is PRINT_AFTER.
    /// Items are split by SplitValues and compared case-insensitively, so "1;2", "1,2" and " 2 ; 1"
    /// all enable both receiving phases.
    /// </summary>
    [IniAttribute("PRINTING", "", IsHidden = false, DisplayOrder = 3,
    DisplayName = "Label Print Options - Receiving", Description = @"
                The following options are available.<br>
                1 - Print labels before receiving.<br>
                2 - Print labels after receiving.<br>  
                <i>If you need more than one option, separate the options with a semicolons. E.g. 1;2<br>Printing control and customisation is controlled by SQL queries located in the application program data folder. Please refer to the configuration manual for more information.</i>
   ")]
    public string Receive_PrintOptions { get; set; }

    /// <summary>
    /// Import costing labels follow this string alone; Receive_PrintOptions does not affect them.
    /// </summary>
    [IniAttribute("PRINTING", "", IsHidden = false, DisplayOrder = 3,
    DisplayName = "Label Print Options - Import Costing", Description = @"
                The following options are available.<br>
                1 - Print labels before receiving (Import Costing).<br>
                2 - Print labels after receiving (Import Costing).<br>  
                <i>If you need more than one option, separate the options with a semicolons. E.g. 1;2<br>Printing control and customisation is controlled by SQL queries located in the application program data folder. Please refer to the configuration manual for more information.</i>
   ")]
    public string ImportCosting_PrintOptions { get; set; }

    /// <summary>
    /// Pick &amp; Pack and Pick &amp; Store share DisplayOrder 4 and the same 1/2 meanings, but
    /// CanPrint reads each string separately.
    /// </summary>
    [IniAttribute("PRINTING", "", IsHidden = false, DisplayOrder = 4,
    DisplayName = "Label Print Options - Pick & Pack", Description = @"
                The following options are available.<br>
                1 - Print labels before picking.<br>
                2 - Print labels after picking.<br>             
             <i>If you need more than one option, separate the options with a semicolons. E.g. 1;2<br>Printing control and customisation is controlled by SQL queries located in the application program data folder. Please refer to the configuration manual for more information.</i>
        ")]
    public string PickAndPack_PrintOptions { get; set; }

    [IniAttribute("PRINTING", "", IsHidden = false, DisplayOrder = 4,
    DisplayName = "Label Print Options - Pick & Store", Description = @"
                The following options are available.<br>
                1 - Print labels before picking.<br>
                2 - Print labels after picking.<br>             
             <i>If you need more than one option, separate the options with a semicolons. E.g. 1;2<br>Printing control and customisation is controlled by SQL queries located in the application program data folder. Please refer to the configuration manual for more information.</i>
        ")]
    public string PickAndStore_PrintOptions { get; set; }

    /// <summary>
    /// CanPrint tests only PRINT_BEFORE in this string.
    /// </summary>
    [IniAttribute("PRINTING", "", IsHidden = false, DisplayOrder = 4,
    DisplayName = "Label Print Options - Consolidation", Description = @"
                The following options are available.<br>
                1 - Print labels before consolidation.<br>
             <i>Printing control and customisation is controlled by SQL queries located in the application program data folder. Please refer to the configuration manual for more information.</i>
        ")]
    public string Consolidation_PrintOptions { get; set; }

    #endregion

    /// <summary>
    /// Check if a separated list of values (for example print options) contains an option
    /// </summary>
    /// <param name="value"></param>
    /// <param name="option"></param>
    /// <returns></returns>
    public static bool ContainsOption(string value, string option) {
      // Null or empty returns false before splitting. SplitValues would return an empty array for
      // these anyway, so the result is the same.
      if (String.IsNullOrEmpty(value)) {
        return false;
      }
      // Matching is per whole item, not by substring. "12" does not contain option "1", while
      // "12;1" does.
      return SplitValues(value).Contains(option, StringComparer.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// The setter copies the sequence with ToArray, so later changes to the source collection are
    /// not seen, and a lazy sequence such as the Cast in ReadRules is evaluated once here. The
    /// getter returns the array itself, typed as IEnumerable.
    /// </summary>
    public IEnumerable<IBarcodeRule> BarcodeHandlingRules { get { return _rules; } set { _rules = value.ToArray(); } }

    /// <summary>
    /// Get encription provider
    /// </summary>
    public object Encription { get; private set; }

    /// <summary>
    /// Computed lazily and cached in _m: the registered modules, plus Printers when Printing is
    /// registered, minus hidden modules, limited to supported modules.
    /// </summary>
    public Modules EnabledModules {
      get {
        // The cache test uses Modules.None, so a result of None is recomputed on every read. Once
        // a non-None value is cached, later changes to RegistrationModules, HideModules or
        // SupportedModules on this object, including those from a reload, do not change it.
        if (_m == Modules.None) {
          var available = ModuleHelper.ToEnum(RegistrationModules);

          // if printing module is available => enable "printers"
          if ((available & Modules.Printing) != 0) {
            // Printers is added alongside a registered Printing module, but it still has to pass
            // the hide and supported filters below.
            available |= Modules.Printers;
          }

          // Worked case: a registered Printing gives Printing|Printers. If HideModules names
          // Printers and SupportedModules includes both, the mask leaves only Printing.
          var hidding = ModuleHelper.ToEnum(HideModules);
          // The final AND keeps only modules present in the supported set, so a registered module
          // outside that set is never reported as enabled.
          var supported = ModuleHelper.ToEnum(SupportedModules);

          // make sure the registered module is supported and not hidden
          _m = (available & ~hidding) & supported;
        }
        return _m;
      }
    }

    /// <summary>
    /// Check if a module is enabled
    /// </summary>
    /// <param name="m"></param>
    /// <returns></returns>
    public bool IsModuleEnabled(Modules m) {
      // Returns true when any bit of m is enabled. Passing a combination of modules therefore asks
      // whether at least one of them is enabled, not all.
      return (EnabledModules & m) != 0;
    }

    #endregion

    /// <summary>
    /// Reads a setting by key as text. Custom settings come from CustomValues and built-in ones
    /// from the property of the same name; in both cases a null result falls back to
    /// setting.DefaultValue.
    /// </summary>
    public string Read(ISetting setting) {
      // attempt to read setting from custom list
      string value = null;
      if (setting.IsCustom) {
        // A key absent from CUSTOM leaves value null, which ends in the default below.
        if (CustomValues.ContainsKey(setting.Key)) {
          value = CustomValues[setting.Key];
        }
        // Only custom settings flagged as passwords pass through Encryption.Decrypt. A built-in
        // property read through the else branch is returned as stored, whatever its IsPassword
        // flag.
        if (value != null && setting.IsPassword) {
          return Encryption.Decrypt(value);
        }
      }
      // otherwise read real from from existing properties
      else {
        // Unknown property names give null from ReadProperty and so fall back to the default.
        // Other values are converted with ToString, so a bool reads back as "True" or "False" and
        // a double uses the current culture.
        value = ReadProperty(setting.Key)?.ToString();
      }

      // return value or default
      return value ?? setting.DefaultValue?.ToString();
    }

    /// <summary>
    /// Counterpart of Read. Custom keys go into CustomValues, encrypted when flagged as passwords,
    /// and reach disk only at the next SaveToIni. Built-in keys are converted from text and set on
    /// the property.
    /// </summary>
    public void Write(ISetting setting, string value) {
      // custom setting
      if (setting.IsCustom) {
        CustomValues[setting.Key] = setting.IsPassword ? Encryption.Encrypt(value) : value;
      }
      // native setting => write to existing properties
      else {
        // A key with no matching public property is ignored by WriteProperty.
        WriteProperty(setting.Key, value);
      }
    }

    private object ReadProperty(string name) {
      // GetProperty with only a name finds public properties and matches case-sensitively, so the
      // key must equal the property name exactly, such as "Dispatch_PackingMode".
      PropertyInfo pi = GetType().GetProperty(name);
      if (pi == null) {
        return null;
      }
      // Returns the boxed current value. The attribute default is not consulted here; Read applies
      // setting.DefaultValue instead.
      return pi.GetValue(this, null);
    }

    /// <summary>
    /// The property must have a public setter and carry an IniAttribute of exactly that type, since
    /// the filter compares GetType() and skips subclasses. The attribute supplies the default that
    /// IniFileLight.ConvertTo receives together with the text and the property type. Properties
    /// such as EnabledModules or BarcodeHandlingRules cannot be set through this path.
    /// </summary>
    private void WriteProperty(string name, string value) {
      PropertyInfo pi = GetType().GetProperty(name);
      if (pi == null) {
        return;
      }

      // get atribute info
      var descriptor = pi.GetCustomAttributes(false)
        .Where(t => t.GetType() == typeof(IniAttribute))
        .Select(t => t as IniAttribute)
        .FirstOrDefault();

      // set actual value
      pi.SetValue(this, IniFileLight.ConvertTo(value, pi.PropertyType, descriptor.DefaultValue), null);
    }
  }
}
