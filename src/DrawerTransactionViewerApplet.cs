/*
 * Opens the drawer transaction viewer page in an 800 by 636 window, and can first load one
 * transaction by number. InitView(int) saves the number as the transaction key, sets up the info
 * viewer with it, then loads the DrawerTransaction component that SetDefaultValues registered in
 * CompList. CleanUpStateSettings clears the state values this class saves.
 */
using System;

using Welririx.Core;
using Welririx.Core.BusinessRule;
using Welririx.Core.Transaction;
using Welririx.Security;
using Welririx.Security.Authorization;
using Welririx.UI.Web;

namespace Welririx.Cashiering
{
	public class DrawerTransactionViewerApplet : InfoViewerApplet
	{
		#region Constants
		const string m_DrawerTran		= "DrawerTransaction";
		const string m_KeyFromPopup	= "KeyFromPopup";
		const string m_TranKey			= "TransactionKey";
		#endregion


		protected override string PageUrl
		{
			get { return PagePath + "/DrawerTransactionViewer.aspx"; }
		}


		public DrawerTransactionViewerApplet()
		{
		}


		public override Result InitView()
		{
			Result res = Result.Success;

			res = OpenWindow(PageUrl, 800, 636);
			SaveStateValue("CurrentPage", "DrawerTransactionViewer.aspx");

			return res;
		}


		public Result InitView(int iTranNo)
		{
			Result res = Result.Success;

			object objKey = iTranNo;
			SaveStateValue(m_TranKey, objKey);

			InitInfoViewer(objKey, m_DrawerTran);
			// The lookup ID must match the one given to CompList.Add in SetDefaultValues.
			IDrawerTransaction oSearchCom = (IDrawerTransaction)CompList.GetByID(m_DrawerTran);
			oSearchCom.TransactionNumber = iTranNo;
			res = oSearchCom.LoadByKey();

			// The window opens even if LoadByKey failed; both results are combined.
			res += InitView();

			return res;
		}


		protected override Result InitialLoad()
		{
			Result res = Result.Success;

			// The flag is set only while the base load runs, which happens only when the current
			// view page is this viewer.
			SaveStateValue("InOriginalInitialLoad", true);
			if (Page.ViewPage.IndexOf("DrawerTransactionViewer.aspx") != -1)
			{
				res += base.InitialLoad();
			}
			ClearStateValue("InOriginalInitialLoad");

			return res;
		}


		protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues();
			if (res.IsSuccess)
			{
				SaveStateValue(m_KeyFromPopup, false);
				if (CompList != null) CompList.Clear();
				CompList.Add("Welririx.Cashiering.DrawerTransaction",  m_DrawerTran);
			}
			return res;
		}


		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(m_KeyFromPopup);
			ClearStateValue(m_TranKey);
			ClearStateValue(m_DrawerTran);
			ClearStateValue("CurrentPage");
		}


		public void Close()
		{
			base.CloseView();
		}
	}
}
