using System.Collections.Generic;

namespace DrateVex.Web.ViewModel
{
    /// <summary>
    /// The organisation chosen from those the Zoho account can use.
    /// </summary>
    public class ChangeOranizationViewModel
    {
        public string Id { get; set; }
        public string CurrentOrganisation { get; set; }
        public string PostAction { get; set; }
        public string PostController { get; set; }
        public List<OrganizationViewModel> Organizations { get; set; }
    }
}
