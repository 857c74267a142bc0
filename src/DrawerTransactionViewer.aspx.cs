using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Popup page for a single drawer transaction; the applet picks the record and opens this page.
	/// </summary>
	public class DrawerTransactionViewer : InfoViewerPage
	{
		#region ASP server data/controls
		protected EditBox ebTransNum;
		protected EditBox ebTransType;
		protected GroupBox GroupBox1;
		protected NavigationBar nvbViewer;
		protected TabPane tpDrawerInfo;
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Sets the popup's caption on every request, postbacks included.
			HeaderTitle = "Drawer Transaction InfoViewer";
		}

		protected override void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The designer wiring runs before the base init, so the Page_Load handler is attached
			// before the load phase can fire.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(Page_Load);
		}
	}
}
