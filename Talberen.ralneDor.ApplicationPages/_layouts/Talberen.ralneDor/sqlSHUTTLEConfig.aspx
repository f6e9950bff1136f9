<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.SqlSHUTTLEConfig, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtSQLShuttleIPAddress" runat="server" />
<asp:TextBox ID="txtSQLSHUTTLEPortAddress" runat="server" />
<asp:Label ID="lblSQLSHUTTLEPortAddress" runat="server" />
<asp:Label ID="lblSQLShuttleIPAddress" runat="server" />
<asp:Button ID="btnTestConn" runat="server" OnClick="OnbtnTestConn_click" />
<asp:Button ID="btnSave" runat="server" OnClick="OnbtnSave_click" />
<asp:Button ID="btnDelete" runat="server" OnClick="OnbtnDelete_click" />
<asp:Label ID="lblMsg" runat="server" />
<asp:Label ID="lblErrorMsg" runat="server" />
<asp:CheckBox ID="chkDomainGroup" runat="server" />
<asp:RequiredFieldValidator ID="requiredFieldValidator1" runat="server" ControlToValidate="txtSQLShuttleIPAddress" />
<asp:RequiredFieldValidator ID="requiredFieldValidator2" runat="server" ControlToValidate="txtSQLSHUTTLEPortAddress" />
</asp:Content>
