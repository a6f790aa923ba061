/*
 * Shows the application log file in a text box on page load, or shows a message when the file is
 * missing or cannot be read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using DrateVex.Config;

namespace DrateVex.Web
{
	public partial class LogView : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			// The settings folder is joined by plain concatenation, so it must end with a path
			// separator.
			string filePath=AppInfo.SettingsFolder + "DrateVex.log";

			if (!File.Exists(filePath))
			{
				tbInfo.Text = "No log file.";
				return;
			}

			try
			{
				// FileShare.ReadWrite lets the file be opened while another writer still holds it.
				var fs = File.Open(filePath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite);
				if (fs == null)
				{
					tbInfo.Text = "Unable to read log file!";
					return;
				}

				var sr = new StreamReader(fs);

				tbInfo.Text = sr.ReadToEnd();
				fs.Close();
				sr.Close();
				fs.Dispose();
			}
			catch(Exception ex)
			{
				tbInfo.Text = "Unable to read log file!\nErr:"+ex.Message;
			}
		}
	}
}
