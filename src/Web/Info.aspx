<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Info.aspx.cs" Inherits="DrateVex.Web.Info" %>
<!DOCTYPE html>
<html>
<head><title>DrateVex - Info</title></head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="tbInfo" runat="server" TextMode="MultiLine" ReadOnly="true" Wrap="false" Rows="40" Width="100%" OnTextChanged="tbInfo_TextChanged" />
    </form>
</body>
</html>
