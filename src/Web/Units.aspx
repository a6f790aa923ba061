<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Units.aspx.cs" Inherits="DrateVex.Web.Units" %>
<!DOCTYPE html>
<html>
<head><title>DrateVex - Units</title></head>
<body>
    <form id="form1" runat="server">
        <h2>Connected units</h2>
        <asp:DataList ID="dataList" runat="server" OnDeleteCommand="dataList_DeleteCommand" OnInit="dataList_Init" OnSelectedIndexChanged="dataList_SelectedIndexChanged">
            <ItemTemplate>
                <b><asp:Label ID="Serial" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("_ID")) %>' /></b>
                <%# HttpUtility.HtmlEncode(Eval("Application")) %> <%# HttpUtility.HtmlEncode(Eval("Version")) %>,
                model <%# HttpUtility.HtmlEncode(Eval("Model")) %>, logged in <%# HttpUtility.HtmlEncode(Eval("LastLoggedIn")) %>;
                user <%# HttpUtility.HtmlEncode(Eval("User")) %> since <%# HttpUtility.HtmlEncode(Eval("UserLoggedIn")) %>;
                last action: <%# HttpUtility.HtmlEncode(Eval("LastAction")) %>
                <asp:Button ID="btnDelete" runat="server" CommandName="Delete" Text="Delete" />
            </ItemTemplate>
        </asp:DataList>
    </form>
</body>
</html>
