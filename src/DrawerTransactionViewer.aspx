<%@ Page Language="c#" AutoEventWireup="false" Inherits="Welririx.Cashiering.DrawerTransactionViewer" %>
<GroupBox ID="GroupBox1" runat="server">
	<EditBox ID="ebTransNum" runat="server" CommonID="DrawerTransaction.TransactionNumber" />
	<EditBox ID="ebTransType" runat="server" CommonID="DrawerTransaction.TransactionType" />
</GroupBox>
