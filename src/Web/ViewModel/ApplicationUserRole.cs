/*
 * Lists the two roles an application user can hold.
 */
namespace DrateVex.Web.ViewModel
{
    public enum ApplicationUserRole
    {
        User,
        Admin
    }
}
