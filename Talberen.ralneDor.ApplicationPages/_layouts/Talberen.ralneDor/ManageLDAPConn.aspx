<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageLDAPConn, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TextBox ID="txtLDAPName" runat="server" />
<asp:TextBox ID="txtUserName" runat="server" />
<asp:TextBox ID="txtPassword" runat="server" />
<asp:TextBox ID="txtDomainName" runat="server" />
<asp:TextBox ID="txtOU" runat="server" />
<asp:Button ID="btnTestConn" runat="server" OnClick="OnbtnTestConn_click" />
<asp:Button ID="btnSave" runat="server" OnClick="OnbtnSave_click" />
<asp:Button ID="btnDelete" runat="server" OnClick="OnbtnDelete_click" />
<asp:Label ID="lblMsg" runat="server" />
<asp:Label ID="lblLDAPSiteSettingDescription" runat="server" />
<asp:Button ID="btnSetLDAPSiteSetting" runat="server" OnClick="OnbtnSetLDAPSetting_click" />
</asp:Content>
