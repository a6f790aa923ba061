/*
 * Carries the header text, the id of the item to delete, and the action and controller to post to
 * after confirming.
 */
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class DeleteConfirmationViewModel
    {
        public string PostDeleteAction
        {
            get;
            set;
        }

        public string PostDeleteController
        {
            get;
            set;
        }

        public string DeleteEntityId { get; set; }

        public string HeaderText { get; set; }
    }
}
