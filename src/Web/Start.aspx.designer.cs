namespace DrateVex.Web
{
    public partial class Start
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblProduct;
        protected global::System.Web.UI.WebControls.Label lblVersion;
        protected global::System.Web.UI.WebControls.Label lblUpdated;
        protected global::System.Web.UI.WebControls.Label lblCompany;
        protected global::System.Web.UI.WebControls.Label lblCopyright;
    }
}
