namespace DrateVex.Web
{
    public partial class Units
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DataList dataList;
    }
}
