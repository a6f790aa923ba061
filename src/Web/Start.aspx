<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Start.aspx.cs" Inherits="DrateVex.Web.Start" %>
<!DOCTYPE html>
<html>
<head><title>DrateVex</title></head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="lblProduct" runat="server" /></h1>
        <p><asp:Label ID="lblVersion" runat="server" /><br /><asp:Label ID="lblUpdated" runat="server" /></p>
        <p><asp:Label ID="lblCompany" runat="server" /><br /><asp:Label ID="lblCopyright" runat="server" /></p>
    </form>
</body>
</html>
