using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ServiceModel;
using DrateVex.Services;
using DrateVex.Config;
using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Repository.Hierarchy;


namespace DrateVex.Web
{
    public partial class Start : System.Web.UI.Page
    {
        /// <summary>
        /// Runs on every request, postbacks included, filling the labels from AppInfo.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            lblCompany.Text = AppInfo.CompanyName;
            lblCopyright.Text = AppInfo.Copyright;
            lblProduct.Text = AppInfo.Product;
            lblVersion.Text = "Version " + AppInfo.Version;
            lblUpdated.Text = "Updated " + AppInfo.Updated;
        }
    }
}
