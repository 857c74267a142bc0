using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Search form for drawer transactions; it declares the controls only and has no search logic
	/// of its own.
	/// </summary>
	public class SearchDrawerTransaction : System.Web.UI.UserControl
	{
		#region ASP Server control declarations
		protected SearchGridLayout SearchGridLayout1;
		protected GroupBox GroupBox1;
		protected EditBox ebRegisterTransNum;
		protected EditBox ebCashDrawerNum;
		protected EditBox ebCashier;
		protected EditBox ebEmployee;
		protected EditBox ebAdjstType;
		protected SearchRange srTransDate;
		protected DropDownBox dbTender;
		protected DropDownBox dbTransType;
		protected NavigationBar NavigationBar1;
		protected Grid gcDrawerTran;
		protected GroupBox gbSearchResults;
		protected EditBox ebRegisterID;
		protected EditBox ebTransNumTo;
		/// <summary>
		/// ebTransNumFrom and ebTransNumTo bound a transaction number range; ebRegisterTransNum
		/// takes a single number.
		/// </summary>
		protected EditBox ebTransNumFrom;
		protected GridColumn gcAdjType;
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent must run before base.OnInit so the empty Page_Load handler is
			// attached ahead of the load phase.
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
