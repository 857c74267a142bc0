/*
 * Drives the void applet. It covers opening on drawer 1000, the range search with its total, and
 * voiding payment 1 (25.5). A supervisor with the reverse-payment right can void directly after
 * answering Yes to the confirm box; a clerk voids through a modal login of such a supervisor. A
 * void shows up as a new register transaction of type V whose drawer row carries the negated
 * amount, while the original's VOIDED value turns 1, and s_Reversal reads both.
 */
using System;
using Welririx.Core;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Cashiering.Tests
{
	public class VoidDrawerTransactionTests : CashieringTest
	{
		private const string s_Applet = "VoidDrawerTransactionApplet";
		/// <summary>
		/// Returns each type-V register transaction with its drawer row, plus transaction 1's
		/// VOIDED value; through Row it is null when nothing was voided and throws if more than one
		/// void exists.
		/// </summary>
		private const string s_Reversal = "SELECT R.REFTRANNO, R.TRANTYPE, R.VOIDREASON, R.USERKEY, D.TRANSACTIONAMOUNT, D.CASHDRAWERKEY, "
			+ "(SELECT VOIDED FROM CASHIERING.DRAWERTRANSACTION WHERE DRWRTRANNO = 1) FROM CASHIERING.REGISTERTRANSACTION R "
			+ "INNER JOIN CASHIERING.DRAWERTRANSACTION D ON D.REGTRANNO = R.REGTRANNO WHERE R.TRANTYPE = 'V'";

		[Theory]
		[InlineData("NOT_LOOKUP", "Void Drawer Transaction")]
		[InlineData("ISLOOKUP", "Lookup Drawer Transactions")]
		public void Open_TitlesTheTabAndListsTheActiveDrawer(string sLookup, string sTitle)
		{
			Result res = Open("clerk", s_Applet, 1000, sLookup);

			Assert.True(res.IsSuccess);
			Assert.Equal(sTitle, Last<CmdSetViewTabTitle>()[0]);
			Assert.Equal("R1", Value("SearchEdit_ebRegisterID"));
			Assert.True(Disabled("SearchEdit_ebRegisterID") && Disabled("SearchEdit_ebCashDrawerNum"));
			Assert.Equal(new long[] { 1, 2, 5 }, Rows());
			Assert.Equal("Total Amount: 31.00", Last<CmdSetGroupTitle>()[1]);
			Assert.Equal(new object[] { "v1_SearchCombo_ddbCDRFamily", "None", "0" }, Last<CmdAddDropDownSelection>());
		}

		[Fact]
		public void RangeSearch_ListsTheRange_AndTotalsItsAmounts()
		{
			Open("clerk", s_Applet, 1000);
			Session.Set("ebTransNumFrom", "2");
			Session.Set("ebTransNumTo", "9");
			Session.Call("PerformSearch");

			Assert.Equal(new long[] { 2, 5 }, Rows());
			// From 2 upward, drawer 1000 keeps 2 and 5: -4.5 + 10 = 5.50.
			Assert.Equal("Total Amount: 5.50", Last<CmdSetGroupTitle>()[1]);
		}

		[Fact]
		public void Supervisor_ConfirmsAndReversesThePayment()
		{
			Open("boss", s_Applet, 1000);
			Session.Select(1);
			Session.Call("OnVoidTransaction");
			Assert.Equal(CmdShowMessageBox.MessageBoxType.YesNoCancel, Last<CmdShowMessageBox>()[1]);

			Assert.True(Session.Answer("Yes").IsSuccess);
			// Reference 1, type V, no reason, user key 2 (boss), amount -25.5 on drawer 1000, and
			// transaction 1 is now marked voided.
			Assert.Equal(new object[] { 1L, "V", DBNull.Value, 2L, -25.5m, 1000L, 1L }, Row(s_Reversal).ItemArray);
		}

		[Fact]
		public void Supervisor_IsRefusedWithoutTheRight_AndForVoidedOrOtherTypes()
		{
			// lead is a supervisor without access item 11, so even after Yes the void is refused
			// and no reversal row appears.
			Open("lead", s_Applet, 1000);
			Session.Select(1);
			Session.Call("OnVoidTransaction");
			Session.Answer("Yes");
			Assert.Equal("You do not have sufficient access to void this transaction.", Last<CmdShowMessageBox>()[0]);
			Assert.Null(Row(s_Reversal));

			// Transaction 5 is seeded as voided and 2 is of type C, so each is refused with its
			// own message.
			Session.Select(5);
			Session.Call("OnVoidTransaction");
			Assert.Equal("This transaction has already been voided.", Last<CmdShowMessageBox>()[0]);

			Session.Select(2);
			Session.Call("OnVoidTransaction");
			Assert.Equal("Only payment transactions can be voided.", Last<CmdShowMessageBox>()[0]);
		}

		[Fact]
		public void Clerk_VoidsWithASupervisorsLogin()
		{
			Open("clerk", s_Applet, 1000);
			Session.Select(1);
			Session.Call("OnVoidTransaction");
			Assert.Contains("modal 375x236 Cashiering/VoidTransactionAdd.aspx: Void Drawer Transaction #1", Session.Shown);

			Session.Set("ebUserName", "boss");
			Session.Set("ebPassword", "secret");
			Session.Set("ebVoidReason", "DUP");
			Assert.True(Session.Call("OnVoidComplete").IsSuccess);

			// The reason typed in the modal is stored, and the user key is that of the supervisor
			// who logged in (2), not the clerk.
			Assert.Equal(new object[] { 1L, "V", "DUP", 2L, -25.5m, 1000L, 1L }, Row(s_Reversal).ItemArray);
			Assert.Equal("closed Cashiering/VoidTransactionAdd.aspx", Session.Shown[Session.Shown.Count - 1]);
		}

		/// <summary>
		/// Each case fails at a different check: wrong password, unknown user, a supervisor lacking
		/// the right, and blank fields, which are flagged on the password control.
		/// </summary>
		[Theory]
		[InlineData("boss", "wrong", "ebPassword", "Password entered is not valid.")]
		[InlineData("nobody", "pw", "ebUserName", "nobody is not a valid user name.")]
		[InlineData("lead", "pw", "ebUserName", "Employee for login does not have sufficient access to void this transaction.")]
		[InlineData("", "", "ebPassword", "A value is required.")]
		public void Clerk_LoginThatCannotVoid_VoidsNothing(string sUser, string sPassword, string sControl, string sMessage)
		{
			Open("clerk", s_Applet, 1000);
			Session.Select(1);
			Session.Call("OnVoidTransaction");
			Session.Set("ebUserName", sUser);
			Session.Set("ebPassword", sPassword);
			Session.Call("OnVoidComplete");

			Assert.Equal(new object[] { sControl, sMessage }, Last<CmdSetValidationMsg>());
			Assert.Null(Row(s_Reversal));
		}

		[Fact]
		public void RegisterPick_AndClose()
		{
			Open("clerk", s_Applet);
			Session.Call("OnRegisterIdClicked");
			Session.Select(1002);
			Session.Close();
			// Picking 1002 puts R3 into the void applet, the same way the search screen does.
			Assert.Equal("R3", Value("SearchEdit_ebRegisterID"));

			Session.Call("Close");
			Assert.Empty(Session.Applets);
		}
	}
}
