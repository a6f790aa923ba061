<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Registration1.aspx.cs" Inherits="DrateVex.Web.Registration1" %>
<!DOCTYPE html>
<html>
<head><title>DrateVex - Registration</title></head>
<body>
    <form id="form1" runat="server">
        <h2>Registration</h2>
        <p><asp:Label ID="lblError" runat="server" ForeColor="Red" /></p>
        <table>
            <tr><th>Registered</th><td><asp:Label ID="lblExpired" runat="server" /></td></tr>
            <tr id="trExpiring" runat="server"><th id="idExpDays" runat="server">Days left</th><td><asp:Label ID="lblExpiryDays" runat="server" /></td></tr>
            <tr><th>Finger print</th><td><asp:Label ID="lblFP" runat="server" /></td></tr>
            <tr><th>Registered to</th><td><asp:Label ID="lblRegistedTo" runat="server" /></td></tr>
            <tr><th>Registration code</th><td><asp:Label ID="lblRegCode" runat="server" /></td></tr>
            <tr><th>Units</th><td><asp:Label ID="lblUnits" runat="server" /></td></tr>
            <tr><th>Modules</th><td><asp:Label ID="lblModules" runat="server" /></td></tr>
            <tr><th>Version</th><td><asp:Label ID="lblVersion" runat="server" /></td></tr>
            <tr><th>Host</th><td><asp:Label ID="lblHost" runat="server" /></td></tr>
        </table>
        <h3>Register</h3>
        <table>
            <tr><th>Hardware finger print</th><td><asp:TextBox ID="HardwareFingerPrint" runat="server" ReadOnly="true" Columns="40" /></td></tr>
            <tr><th>Name</th><td><asp:TextBox ID="RegistratioName" runat="server" Columns="40" /></td></tr>
            <tr><th>Registration code</th><td><asp:TextBox ID="RegistrationCode" runat="server" Columns="40" /></td></tr>
        </table>
        <p><asp:Button ID="Register" runat="server" Text="Register" OnClick="OnRegister_Click" /></p>
    </form>
</body>
</html>
