<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LogView.aspx.cs" Inherits="DrateVex.Web.LogView" %>
<!DOCTYPE html>
<html>
<head><title>DrateVex - Log</title></head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="tbInfo" runat="server" TextMode="MultiLine" ReadOnly="true" Wrap="false" Rows="40" Width="100%" />
    </form>
</body>
</html>
