<%@ Page Language="c#" %>
<EditBox ID="ebUserName" runat="server" Required="true" />
<EditBox ID="ebPassword" runat="server" Required="true" />
<EditBox ID="ebVoidReason" runat="server" />
