// Stand-in for Zoho's sign-in service (OAuth 2), which is not rebuilt here. It plays both sides
// on this machine: the grant request goes straight back to the callback with a code and the
// state, and the tokens, their expiry and the organisation are kept in App_Data/zoho.ini.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DrateVex.Common;
using DrateVex.Config;

namespace DrateVex.Stubs
{
    internal class ZohoAuthenticationManager : IZohoAuthenticationManager
    {
        static readonly string FileName = AppInfo.SettingsFolder + "zoho.ini";
        readonly IniFileLight ini = new IniFileLight(FileName);

        static readonly ZohoOrganisation[] Organisations =
        {
            new ZohoOrganisation { Id = "1001", Name = "Main Organisation" },
            new ZohoOrganisation { Id = "1002", Name = "Second Organisation" }
        };

        public ZohoAuthenticationManager()
        {
            ini.Populate(this);
        }

        [Ini("ZOHO")] public string ClientId { get; set; }
        [Ini("ZOHO", IsPassword = true)] public string ClientSecret { get; set; }
        [Ini("ZOHO")] public string GrantCode { get; set; }
        [Ini("ZOHO", IsPassword = true)] public string RefreshToken { get; set; }
        [Ini("ZOHO", IsPassword = true)] public string AccessToken { get; set; }
        [Ini("ZOHO")] public DateTime AccessTokenExpiryUnc { get; set; }
        [Ini("ZOHO")] public string OrganisationId { get; set; }

        public string OrganisationName
        {
            get { return Organisations.Where(o => o.Id == OrganisationId).Select(o => o.Name).FirstOrDefault(); }
        }

        public bool IsRefreshTokenValid { get { return !string.IsNullOrEmpty(RefreshToken); } }
        public bool IsAccessTokentTokenValid { get { return !string.IsNullOrEmpty(AccessToken) && AccessTokenExpiryUnc > DateTime.UtcNow; } }

        public void Save()
        {
            ini.WriteBack(this);
            ini.Save(FileName);
        }

        public string GenerateGrantTokenRequest(string callbackUri, string state)
        {
            if (string.IsNullOrEmpty(ClientId) || string.IsNullOrEmpty(ClientSecret))
                throw new Exception("Client id and secret are required.");
            GrantCode = Guid.NewGuid().ToString("N");
            Save();
            return callbackUri + (callbackUri.Contains("?") ? "&" : "?") + "code=" + GrantCode + "&state=" + Uri.EscapeDataString(state);
        }

        public Task GenerateAccessAndRefreshToken(string code, string location)
        {
            // The location argument is ignored in this stub; Zoho's service takes no part, and the
            // client id and secret are only checked for being non-empty.
            if (string.IsNullOrEmpty(GrantCode) || code != GrantCode)
                throw new Exception("Invalid grant code.");
            GrantCode = "";
            RefreshToken = Guid.NewGuid().ToString("N");
            if (string.IsNullOrEmpty(OrganisationId)) OrganisationId = Organisations[0].Id;
            return GetToken();
        }

        public Task GetToken()
        {
            if (!IsRefreshTokenValid)
                throw new Exception("Not authenticated.");
            // A random token with a fixed one-hour life made on this machine; no refresh request
            // is sent, unlike Zoho, where the refresh token is exchanged with its server.
            AccessToken = Guid.NewGuid().ToString("N");
            AccessTokenExpiryUnc = DateTime.UtcNow.AddHours(1);
            Save();
            return Task.FromResult(0);
        }

        public Task RevokeRefreshToken()
        {
            RefreshToken = AccessToken = "";
            AccessTokenExpiryUnc = DateTime.MinValue;
            Save();
            return Task.FromResult(0);
        }

        public Task<IEnumerable<ZohoOrganisation>> GetOrganizations()
        {
            if (!IsRefreshTokenValid)
                throw new Exception("Not authenticated.");
            // Always the same two built-in organisations here, not the ones the signed-in Zoho
            // account belongs to.
            return Task.FromResult<IEnumerable<ZohoOrganisation>>(Organisations);
        }

        public Task SetOrganization(string id)
        {
            if (!Organisations.Any(o => o.Id == id))
                throw new Exception("Unknown organisation " + id);
            OrganisationId = id;
            Save();
            return Task.FromResult(0);
        }
    }
}
