using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DrateVex.Interfaces.Model;

namespace DrateVex.Common
{
    public static class Util
    {
        /// <summary>
        /// The number in s, or defaultValue when s is not a whole number.
        /// </summary>
        public static long ParseNumber(string s, long defaultValue)
        {
            long value;
            return long.TryParse(s, out value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// An organisation that the Zoho account can work with.
    /// </summary>
    public class ZohoOrganisation
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Sign-in to Zoho (OAuth 2): the client's id and secret, the grant, and the access and
    /// refresh tokens.
    /// </summary>
    public interface IZohoAuthenticationManager
    {
        string ClientId { get; set; }
        string ClientSecret { get; set; }
        void Save();
        bool IsRefreshTokenValid { get; }
        bool IsAccessTokentTokenValid { get; }
        string OrganisationName { get; }
        string OrganisationId { get; }
        DateTime AccessTokenExpiryUnc { get; }
        string GenerateGrantTokenRequest(string callbackUri, string state);
        Task GenerateAccessAndRefreshToken(string code, string location);
        Task GetToken();
        Task RevokeRefreshToken();
        Task<IEnumerable<ZohoOrganisation>> GetOrganizations();
        Task SetOrganization(string id);
    }
}

namespace DrateVex.Common.Interfaces
{
    public interface IDependencyResolver
    {
        object GetService(Type serviceType);
        IEnumerable<object> GetServices(Type serviceType);
    }

    public interface IAppInfo
    {
        string Version { get; }
        string SettingsFolder { get; }
    }
}

namespace DrateVex.Common.Interfaces.Model
{
    /// <summary>
    /// A column added to a table after its first release.
    /// </summary>
    public class SchemaChange
    {
        public string ColumnName { get; set; }
        public string TypeDetails { get; set; }
    }
}

namespace DrateVex.Common.Interfaces.Plugin
{
    /// <summary>
    /// Runs a label's data query against the ERP.
    /// </summary>
    public interface ICustomPrintData
    {
        DataSet GetData(IDictionary<string, object> parameters, string sqlScript);
        string GetDefaultQuery(string labelTypeName);
    }

    /// <summary>
    /// The ERP's store of numbered pallet labels.
    /// </summary>
    public interface IPalletData
    {
        void DeleteLabelsByJobID(string jobId);
        void UpdateLabels(List<IPalletLabelDetails> labels);
        IPalletLabelDetails InsertLabel(IPalletLabelDetails label);
    }

    public interface IConsolidationTracking
    {
        double GetConsolidatedQty(string order, string item, string warehouse);
        void AddConsolidatedQty(string order, string item, string warehouse, double qty);
        void RemoveConsolidatedQty(string order, string item, string warehouse, double qty);
        void UpdateOrderConsolidatedBins(List<string> orders, Action<string, string> onBin);
        void ClearOrderConsolidationBin(string order);
        void AddOrderConsolidationBin(string order, string bin);
    }
}

namespace DrateVex.Common.Interfaces.LabelPrinting
{
    /// <summary>
    /// The answer to "can this label be printed?", sent to the scanner as KEY=VALUE; text.
    /// </summary>
    public class CanPrintResult
    {
        List<KeyValuePair<string, string>> templates = new List<KeyValuePair<string, string>>();

        public bool CanPrint { get; set; }
        public string CustomMessage { get; set; }
        public int MaxCopies { get; set; }
        public bool ConfirmLabels { get; set; }
        public bool ShowWindow { get; set; }

        public void AssignTemplates(List<KeyValuePair<string, string>> list)
        {
            templates = list;
        }

        /// <summary>
        /// For example "CANPRINT=1;MAXCOPIES=100;CONFIRMLABELS=0;SHOWWINDOW=1;MESSAGE=;TEMPLATES=A=Label A,B=Label B".
        /// </summary>
        public string Encode()
        {
            return string.Format("CANPRINT={0};MAXCOPIES={1};CONFIRMLABELS={2};SHOWWINDOW={3};MESSAGE={4};TEMPLATES={5}",
                CanPrint ? 1 : 0, MaxCopies, ConfirmLabels ? 1 : 0, ShowWindow ? 1 : 0, CustomMessage,
                string.Join(",", templates.Select(t => t.Key + "=" + t.Value)));
        }
    }
}
