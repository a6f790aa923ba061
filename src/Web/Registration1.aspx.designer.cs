namespace DrateVex.Web
{
    public partial class Registration1
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.Label lblExpired;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trExpiring;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell idExpDays;
        protected global::System.Web.UI.WebControls.Label lblExpiryDays;
        protected global::System.Web.UI.WebControls.Label lblFP;
        protected global::System.Web.UI.WebControls.Label lblRegistedTo;
        protected global::System.Web.UI.WebControls.Label lblRegCode;
        protected global::System.Web.UI.WebControls.Label lblUnits;
        protected global::System.Web.UI.WebControls.Label lblModules;
        protected global::System.Web.UI.WebControls.Label lblVersion;
        protected global::System.Web.UI.WebControls.Label lblHost;
        protected global::System.Web.UI.WebControls.TextBox HardwareFingerPrint;
        protected global::System.Web.UI.WebControls.TextBox RegistratioName;
        protected global::System.Web.UI.WebControls.TextBox RegistrationCode;
        protected global::System.Web.UI.WebControls.Button Register;
    }
}
