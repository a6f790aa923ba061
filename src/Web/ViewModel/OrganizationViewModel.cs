/*
 * Id and display name of an organisation.
 */
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class OrganizationViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
