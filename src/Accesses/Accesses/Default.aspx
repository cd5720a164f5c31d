<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Accesses.Default" %>
<!DOCTYPE html>
<html>
<head>
    <title>Accesses</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>
            Log file: <asp:Label ID="lblLogName" runat="server" />
            <asp:ImageButton ID="cmdRefresh" runat="server" OnClick="btnRefresh_Click" AlternateText="Refresh" ImageUrl="~/refresh.png" />
        </p>
        <p>Updates every <asp:Label ID="lblIntervalLabel" runat="server" /> seconds.</p>
        <asp:UpdatePanel ID="updStatusPanel" runat="server">
            <ContentTemplate>
                <asp:Timer ID="tmrUpdateInterval" runat="server" OnTick="Timer1_Tick" />
                <p>Searches: <asp:Label ID="lblNumSearches" runat="server" /></p>
                <p>Restores: <asp:Label ID="lblNumRestores" runat="server" /></p>
                <p>Downloads: <asp:Label ID="lblNumRetrievals" runat="server" /></p>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
