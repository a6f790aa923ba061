/*
 * Carries what a confirmation page needs: the action and controller to post to afterwards, the
 * item Id, and header and body text.
 */
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class ConfirmationViewModel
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

        public string Id { get; set; }

        public string HeaderText { get; set; }

        public string BodyText { get; set; }
    }
}
