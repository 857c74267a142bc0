<%@ Control Language="c#" AutoEventWireup="false" Inherits="Welririx.Cashiering.SearchDrawerTransaction" %>
<GroupBox ID="GroupBox1" runat="server">
	<EditBox ID="ebTransNumFrom" runat="server" />
	<EditBox ID="ebTransNumTo" runat="server" />
	<EditBox ID="SearchEdit_ebRegisterID" runat="server" CommonID="DrawerTransaction.CashRegister.RegisterID" />
	<EditBox ID="SearchEdit_ebCashier" runat="server" CommonID="DrawerTransaction.Cashier.EmployeeID" />
	<EditBox ID="SearchEdit_ebCashDrawerNum" runat="server" CommonID="DrawerTransaction.CashDrawer.CashDrawerKey" />
	<EditBox ID="SearchEdit_edbAPNO" runat="server" Visible="false" />
	<DropDownBox ID="SearchCombo_ddbCDRFamily" runat="server" Visible="false" />
	<EditBox ID="SearchEdit_ebAccountNumber" runat="server" Visible="false" />
</GroupBox>
<GroupBox ID="gbSearchResults" runat="server">
	<Grid ID="gcDrawerTran" runat="server" DataKeyField="TRANNO">
		<GridColumn runat="server" DataField="TRANNO" CommonID="DrawerTransaction.TransactionNumber" />
		<GridColumn runat="server" DataField="TRANTYPE" CommonID="DrawerTransaction.TransactionType" />
		<GridColumn runat="server" DataField="TRANAMT" CommonID="DrawerTransaction.TransactionAmount" />
		<GridColumn runat="server" DataField="REGISTERID" CommonID="DrawerTransaction.CashRegister.RegisterID" />
		<GridColumn runat="server" DataField="DRAWER" CommonID="DrawerTransaction.CashDrawer.CashDrawerKey" />
		<GridColumn runat="server" DataField="VOIDED" CommonID="DrawerTransaction.IsVoided" />
	</Grid>
</GroupBox>
