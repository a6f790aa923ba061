/*
 * Form model for an authentication step. ClientId and ClientSecret are required inputs.
 * IsAuthenticated, Status, OrganisationName and CallBackUri report the outcome, and only this
 * assembly can set the last three.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class ZohoAuthenticationViewModel
    {
        /// <summary>
        /// Client ID from Zoho Developer Console
        /// </summary>
        [Required]
        [DisplayName("Client ID")]
        public string ClientId { get; set; }

        /// <summary>
        /// Client Secret from Zoho Developer Console
        /// </summary>
        [Required]
        [DisplayName("Client Secret")]
        public string ClientSecret { get; set; }

        public bool IsAuthenticated { get; set; } = false;

        public string Status { get; internal set; }

        [DisplayName("Organisation Name")]
        public string OrganisationName { get; internal set; }

        public string CallBackUri { get; internal set; }
    }
}
