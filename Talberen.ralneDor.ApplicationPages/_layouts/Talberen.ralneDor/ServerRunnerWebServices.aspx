<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ServerRunnerWebServices, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvPublishedWebServices" runat="server" OnPageIndexChanging="DgvPublishedWebServices_PageIndexChanging" OnRowDeleting="DgvPublishedWebServices_RowDeleting" OnRowDataBound="DgvPublishedWebServices_RowDataBound" AllowPaging="true" />
<asp:GridView ID="dgvQSPublishedWebServices" runat="server" OnPageIndexChanging="DgvQsPublishedWebServices_PageIndexChanging" OnRowDeleting="DgvQsPublishedWebServices_RowDeleting" OnRowDataBound="DgvQSPublishedWebServices_RowDataBound" OnRowEditing="DgvQSPublishedWebServices_RowEditing" OnRowCancelingEdit="DgvQSPublishedWebServices_RowCancelingEdit" OnRowUpdating="DgvQSPublishedWebServices_RowUpdating" AllowPaging="true" />
<asp:Label ID="lblNoPublishedWebService" runat="server" />
<asp:DropDownList ID="ddlProduct" runat="server" OnSelectedIndexChanged="DdlProduct_OnSelectedIndexChanged" AutoPostBack="true" />
<asp:Label ID="lblStatus" runat="server" />
<asp:Label ID="lblQuery" runat="server" />
<asp:Label ID="lbltxShuttle" runat="server" />
<asp:TextBox ID="txtServiceName" runat="server" />
</asp:Content>
