/*
 * Drives the drawer transaction search applet against the seeded site. Each test checks which
 * transaction numbers the grid lists, the total shown in the results group title, which fields are
 * filled, disabled or hidden, and how the register picker hands its choice back. Opening with a
 * drawer number (1000, 1002) fills the search from that drawer before any search is asked for.
 */
using System.Linq;
using Welririx.Core;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Cashiering.Tests
{
	public class SearchDrawerTransactionTests : CashieringTest
	{
		private const string s_Applet = "SearchDrawerTransactionApplet";

		[Fact]
		public void Open_TitlesTheTabAndKeepsUnlicensedFieldsHidden()
		{
			Result res = Open("clerk", s_Applet);

			Assert.Equal("", res.Text);
			Assert.Equal(new object[] { "Lookup Drawer Transactions", "v1" }, Last<CmdSetViewTabTitle>());
			Assert.False(Session.Top.FindControl("SearchEdit_edbAPNO").Visible);
			Assert.False(Session.Top.FindControl("SearchCombo_ddbCDRFamily").Visible);
			Assert.False(Session.Top.FindControl("SearchEdit_ebAccountNumber").Visible);
		}

		[Fact]
		public void RangeSearch_LeavesOutFundsAndGroupsWithoutAccess_AndTotals()
		{
			Open("clerk", s_Applet);
			Session.Set("ebTransNumFrom", "1");
			Session.Set("ebTransNumTo", "9");
			Session.Call("PerformSearch");

			// The clerk's range 1..9 leaves out 3 (type N) and 4 (group Back); the total is 25.5 -
			// 4.5 + 10 + 12 = 43.00, and the voided 5 still counts.
			Assert.Equal(new long[] { 1, 2, 5, 7 }, Rows());
			Assert.Equal(new object[] { "v1_gbSearchResults", "Total Amount: 43.00" }, Last<CmdSetGroupTitle>());

			// Of those four rows, only 7 is at R3 (drawer 1002).
			Session.Set("SearchEdit_ebRegisterID", "R3");
			Session.Call("PerformSearch");
			Assert.Equal(new long[] { 7 }, Rows());
			Assert.Equal("Total Amount: 12.00", Last<CmdSetGroupTitle>()[1]);
		}

		[Fact]
		public void RangeSearch_WithABlankBound_DoesNotSearch()
		{
			Open("clerk", s_Applet);
			Session.Set("ebTransNumFrom", "1");
			Session.Call("PerformSearch");

			Assert.Null(Rows());
		}

		[Fact]
		public void ActiveDrawer_RegisterBased_FillsAndDisablesRegisterAndDrawer_AndListsIt()
		{
			Open("clerk", s_Applet, 1000);

			Assert.Equal("R1", Value("SearchEdit_ebRegisterID"));
			Assert.Equal("1000", Value("SearchEdit_ebCashDrawerNum"));
			Assert.True(Disabled("SearchEdit_ebRegisterID") && Disabled("SearchEdit_ebCashDrawerNum"));
			// Drawer 1000 alone gives 25.5 - 4.5 + 10 = 31.00; transaction 3 stays out even though
			// it is on this drawer.
			Assert.Equal(new long[] { 1, 2, 5 }, Rows());
			Assert.Equal("Total Amount: 31.00", Last<CmdSetGroupTitle>()[1]);
		}

		[Fact]
		public void ActiveDrawer_CashierBased_FillsTheDrawersCashier()
		{
			// Style 0 makes the active drawer cashier-based, so the drawer's cashier is filled in
			// instead of its register.
			Exec("CASHIERING", "UPDATE CASHIERINGSETUP SET CASHDRAWERSTYLE = 0");
			Open("boss", s_Applet, 1002);

			Assert.Equal("E200", Value("SearchEdit_ebCashier"));
			Assert.True(Disabled("SearchEdit_ebCashier"));
			Assert.Equal("", Value("SearchEdit_ebRegisterID"));
			Assert.Equal(new long[] { 7 }, Rows());
		}

		[Fact]
		public void RegisterPick_PutsTheSelectedRegistersId()
		{
			Open("clerk", s_Applet);
			Session.Call("OnRegisterIdClicked");
			Assert.IsType<RegisterSearchApplet>(Session.Top);
			// The picker lists every register, including R2 in group Back, which the clerk's
			// searches never show.
			Assert.Equal(new long[] { 1000, 1001, 1002 }, Rows());

			Session.Select(1001);
			Session.Close();
			Assert.Equal("R2", Value("SearchEdit_ebRegisterID"));

			// Closing the picker without a selection leaves the earlier R2 in place.
			Session.Call("OnRegisterIdClicked");
			Session.Close();
			Assert.Equal("R2", Value("SearchEdit_ebRegisterID"));
		}

		[Fact]
		public void Close_ClosesTheScreen()
		{
			Open("clerk", s_Applet);
			Session.Call("Close");

			Assert.Empty(Session.Applets);
			Assert.Contains("closed SearchDrawerTransactionApplet", Session.Shown);
		}
	}
}
