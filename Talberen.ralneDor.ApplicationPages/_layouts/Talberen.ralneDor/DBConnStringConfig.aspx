<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.DBConnStringConfig, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblMessage" runat="server" />
<asp:DropDownList ID="ddlAuthType" runat="server" />
<asp:TextBox ID="txtSQLServer" runat="server" />
<asp:TextBox ID="txtDBName" runat="server" />
<asp:TextBox ID="txtUserName" runat="server" />
<asp:TextBox ID="txtPassword" runat="server" />
<asp:Button ID="btnUpdate" runat="server" OnClick="BtnUpdate_Click" />
<div id="divCredentials" runat="server"></div>
</asp:Content>
