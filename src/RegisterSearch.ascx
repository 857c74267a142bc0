<%@ Control Language="c#" %>
<Grid ID="gcCashRegister" runat="server" DataKeyField="REGISTERKEY">
	<GridColumn runat="server" DataField="REGISTERKEY" CommonID="CashRegister.CashRegisterKey" />
	<GridColumn runat="server" DataField="REGISTERID" CommonID="CashRegister.RegisterID" />
	<GridColumn runat="server" DataField="REGISTERGROUP" CommonID="CashRegister.RegisterGroupSetupKey.RegisterGroup" />
</Grid>
