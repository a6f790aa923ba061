/*
 * Fills tbInfo with the text returned by the service class's Info method on every load, postbacks
 * included.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DrateVex.Config;
namespace DrateVex.Web
{
    public partial class Info : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            tbInfo.Text = new DrateVexWS().Info();
        }

        protected void tbInfo_TextChanged(object sender, EventArgs e)
        {

        }
    }
}
