<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageSAPCredentials, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvManageSAPCredentials" runat="server" OnPageIndexChanging="DgvManageSAPCredentials_PageIndexChanging" OnRowCommand="DgvManageSAPCredentials_RowCommand" OnRowEditing="DgvManageSAPCredentials_RowEditing" OnRowDeleting="DgvManageSAPCredentials_RowDeleting" OnRowDataBound="DgvManageSAPCredentials_RowDataBound" AllowPaging="true" />
<asp:GridView ID="dgvAllSAPCredentials" runat="server" OnRowCommand="DgvAllSAPCredentials_RowCommand" OnRowDeleting="DgvAllSAPCredentials_RowDeleting" OnPageIndexChanging="DgvAllSAPCredentials_PageIndexChanging" OnRowDataBound="DgvAllSAPCredentials_RowDataBound" AllowPaging="true" />
<asp:Label ID="lblId" runat="server" />
<asp:Label ID="lblUserName" runat="server" />
<asp:TextBox ID="txtUserName" runat="server" />
<asp:TextBox ID="txtPassword" runat="server" />
<asp:TextBox ID="txtLanguage" runat="server" />
<asp:DropDownList ID="ddlSAPServer" runat="server" OnSelectedIndexChanged="ddlSAPServer_SelectedIndexChanged" AutoPostBack="true" />
<div id="divUserData" runat="server"></div>
<asp:Label ID="lblMsg" runat="server" />
<asp:Button ID="btnSave" runat="server" OnClick="OnbtnSave_click" />
</asp:Content>
