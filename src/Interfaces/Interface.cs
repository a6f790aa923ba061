using System.Collections.Generic;
using DrateVex.Interfaces.Plugin;

namespace DrateVex.Interface
{
    /// <summary>
    /// The ERP plugin the service runs on. Each feature is asked for as an interface; null means
    /// the plugin does not support it.
    /// </summary>
    public interface IPlugin
    {
        T GetInterface<T>() where T : class;
        Modules SupportedModules { get; }
        IEnumerable<string> ExtraInfo { get; }
    }
}

namespace DrateVex.Interface.Config
{
    /// <summary>
    /// The settings as the plugins see them.
    /// </summary>
    public interface IProgramSettings
    {
        string Read(ISetting setting);
        void Write(ISetting setting, string value);
    }

    /// <summary>
    /// A barcode rewrite rule.
    /// </summary>
    public interface IBarcodeRule
    {
        string Symbology { get; set; }
        string Match { get; set; }
        string Replace { get; set; }
    }
}

namespace DrateVex.Interface.Model
{
    /// <summary>
    /// A quantity of one item at one location, with its tracking values.
    /// </summary>
    public interface IInventory
    {
        string ItemCode { get; }
        string SerialNo { get; }
        string Colour { get; }
        string Grade { get; }
        string Size { get; }
        string RevisionNo { get; }
        string BatchNo { get; }
        System.DateTime? ExpiryDate { get; }
        string Location { get; }
        double BaseQty { get; }
        string Unit { get; }
    }
}

namespace DrateVex.Interfaces.Plugin
{
    /// <summary>
    /// One setting: a property of ProgramSettings, or a plugin's own value kept in [CUSTOM].
    /// </summary>
    public interface ISetting
    {
        string Key { get; }
        bool IsCustom { get; }
        bool IsPassword { get; }
        bool IsHidden { get; }
        object DefaultValue { get; }
    }

    public interface IDeviceInfo
    {
        string Serial { get; }
        string Grouping { get; }
        IDeviceOperator Operator { get; }
    }

    public interface IDeviceOperator
    {
        string UserName { get; }
        string Grouping { get; }
    }
}

namespace DrateVex.Interfaces.Model
{
    /// <summary>
    /// The ERP's users and locations.
    /// </summary>
    public interface IGeneralData
    {
        IEnumerable<DrateVex.Model.DeviceOperator> GetUsers();
        IEnumerable<DrateVex.Model.LocationMaster> GetLocations();
    }

    public interface IConsolidationData
    {
    }

    /// <summary>
    /// A numbered pallet label kept by the ERP.
    /// </summary>
    public interface IPalletLabelDetails
    {
        long PalletId { get; }
        string HeaderId { get; }
        string SSCC { get; set; }
        string ItemCode { get; }
        decimal Quantity { get; }
        string Unit { get; }
        string SerialNo { get; }
        string Colour { get; }
        string Grade { get; }
        string Size { get; }
        string RevisionNo { get; }
        string BatchNo { get; }
        System.DateTime? ExpiryDate { get; }
        System.DateTime Created { get; }
        string PrintJobId { get; set; }
        IDictionary<string, object> CustomFields { get; }
    }

    public interface IInternalStateCollection
    {
        void Add(string value);
        IEnumerable<string> Get();
    }
}

namespace DrateVex.Interfaces.Model.IO
{
    public interface IDataReader
    {
        IEnumerable<T> Read<T>() where T : new();
    }
}
