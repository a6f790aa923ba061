/*
 * Shows the current registration details and lets the user register with a name and code. Loading
 * failures are shown in the error label instead of failing the page; registering shows a browser
 * alert and then reloads the details.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net;


namespace DrateVex.Web
{
    public partial class Registration1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           PopulateInfo();
        }

        void PopulateInfo()
        {
            try
            {
                var reg = new DrateVex.Registration.RegistrationInfo();

                lblRegCode.Text = reg.RegistrationCode;
                lblExpired.Text = reg.Expired || reg.IsDemo ? "No" : "Yes";

                // With zero days left the expiring row is hidden; otherwise the count is shown in
                // invariant culture.
                if (reg.DaysLeft == 0)
                {
                    trExpiring.Style.Add("display", "none");
                }
                else
                {
                    lblExpiryDays.Text = reg.DaysLeft.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                lblFP.Text = reg.FingerPrint;
                lblRegistedTo.Text = reg.IsDemo ? "*** DEMO ***" : reg.Name;
                lblModules.Text = Registration.ModuleHelper.ToString(reg.Modules);
                lblUnits.Text = reg.Units.ToString(System.Globalization.CultureInfo.InvariantCulture);
                lblVersion.Text = reg.Version;

                HardwareFingerPrint.Text = reg.FingerPrint;
                lblHost.Text = Dns.GetHostName();

                // Clears any error left from an earlier failed load.
                lblError.Text = "";
            }
            catch(Exception)
            {
                lblError.Text = "Unable load registration components!";
            }
        }

        protected void OnRegister_Click(object sender, EventArgs e)
        {
            var name = this.RegistratioName.Text;
            var code = this.RegistrationCode.Text;

            try
            {
                // The boolean result chooses the alert; PopulateInfo runs again so the labels show
                // the new registration.
                if (Registration.RegistrationInfo.Register(name, code))
                {
                    Response.Write("<script>alert('Registration Successful!');</script>");
                }
                else
                {
                    Response.Write("<script>alert('Invalid Code!');</script>");
                }

                PopulateInfo();
            }
            catch(Exception)
            {
                Response.Write("<script>alert('Unable to load registration components!');</script>");
            }
        }
    }
}
