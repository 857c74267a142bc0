/*
 * Opens the transaction viewer popup for seeded payment 1 and checks its window and fields; the
 * unknown number 99 yields the NoDataFound result (code 100) instead.
 */
using Welririx.Core;
using Xunit;

namespace Welririx.Cashiering.Tests
{
	public class DrawerTransactionViewerTests : CashieringTest
	{
		[Fact]
		public void Popup_ShowsTheTransaction()
		{
			Result res = Open("clerk", "DrawerTransactionViewerApplet", 1);

			Assert.Equal("", res.Text);
			Assert.Contains("window 800x636 Cashiering/DrawerTransactionViewer.aspx: Drawer Transaction InfoViewer", Session.Shown);
			Assert.Equal(1, Value("ebTransNum"));
			Assert.Equal(CashDrawerTranType.Payment, Value("ebTransType"));
		}

		[Fact]
		public void Popup_OfAnUnknownNumber_ReportsNoDataFound()
		{
			Assert.True(Open("clerk", "DrawerTransactionViewerApplet", 99).IsNoDataFound);
		}
	}
}
