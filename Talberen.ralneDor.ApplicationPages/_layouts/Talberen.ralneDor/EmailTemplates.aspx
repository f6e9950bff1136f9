<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.EmailTemplates, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= pageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= pageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><%= pageDescription %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:DropDownList ID="ddlEmailTemplates" runat="server" OnSelectedIndexChanged="DdlEmailTemplates_SelectedIndexChanged" AutoPostBack="true" />
<asp:TextBox ID="txtSubject" runat="server" />
<asp:Label ID="lblMsg" runat="server" />
<SharePoint:InputFormTextBox ID="txtMyRichTextBox" runat="server" />
<asp:Button ID="btnSave" runat="server" OnClick="BtnSave_Click" />
</asp:Content>
