<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ArchiveDataFiles, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvDataFiles" runat="server" OnRowDataBound="DgvDataFiles_RowDataBound" />
<asp:DropDownList ID="ddlFolderNames" runat="server" />
<asp:Label ID="lblFileDestValue" runat="server" />
<asp:Label ID="lblError" runat="server" />
<asp:Button ID="btnArchive" runat="server" OnClick="BtnArchive_onclick" />
</asp:Content>
