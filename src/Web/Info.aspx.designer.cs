namespace DrateVex.Web
{
    public partial class Info
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox tbInfo;
    }
}
