<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>DrateVex - Sign in</title></head>
<body>
    <form id="form1" runat="server">
        <asp:Login ID="Login1" runat="server" DestinationPageUrl="~/Home/Index" />
    </form>
</body>
</html>
