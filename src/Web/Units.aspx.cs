/*
 * Lists connected clients in a DataList. BindData builds a DataTable by reflection, one column per
 * instance property of ConnectedClient plus a unique key, and one row per entry in
 * ConnectedClient.Clients. Delete removes a client by its serial label and then redirects back to
 * the same page.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DrateVex.Config;
namespace DrateVex.Web
{
    public partial class Units : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Binds on the first request only; postbacks are not rebound here.
            if (Page.IsPostBack)
                return;

            BindData();
        }

        protected void dataList_DeleteCommand(object source, DataListCommandEventArgs e)
        {
            Label serialLabel = e.Item.FindControl("Serial") as Label;

            if (serialLabel != null)
            {
                ConnectedClient.Delete(serialLabel.Text);
            }
            BindData();

            // Redirects to the same URL so the browser makes a fresh request; false lets the
            // current request finish without ThreadAbortException.
            Response.Redirect(Request.Url.ToString(), false);
        }

        protected void dataList_Init(object sender, EventArgs e)
        {


        }


        protected void BindData()
        {
            var devices = ConnectedClient.Clients;

            DataSet ds = new DataSet();

            DataTable dt = ds.Tables.Add("Units");


            // One column per instance property; static properties are skipped.
            foreach (var p in typeof(ConnectedClient).GetProperties())
            {
                if (p.GetGetMethod().IsStatic)
                    continue;

                dt.Columns.Add(p.Name);
            }

            // _ID holds the raw Clients entry and is the primary key, so a duplicate entry makes
            // Rows.Add throw a ConstraintException.
            var unique = dt.Columns.Add("_ID");
            unique.Unique = true;

            dt.PrimaryKey = new DataColumn[] { unique };
            foreach (var dev in devices)
            {
                var cInfo = new ConnectedClient(dev);
                var row = dt.NewRow();

                row["_ID"] = dev;

                // Values are copied by property name into the columns created above.
                foreach (var p in typeof(ConnectedClient).GetProperties().Where(p => !p.GetGetMethod().IsStatic))
                {
                    row[p.Name] = p.GetValue(cInfo, null);
                }

                dt.Rows.Add(row);
            }

            dataList.DataSource = null;
            dataList.DataSource = ds;
            dataList.DataBind();

           
        }

        protected void dataList_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
