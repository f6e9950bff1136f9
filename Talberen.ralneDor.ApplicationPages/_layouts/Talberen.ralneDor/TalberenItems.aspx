<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.TalberenItems, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblMessage" runat="server" />
<SharePoint:SPGridView ID="spGridViewTasks" runat="server" />
<asp:Label ID="lblNoSupportingDocs" runat="server" />
<asp:GridView ID="dgvSupportingDocs" runat="server" OnRowDataBound="DgvSupportingDocs_RowDataBound" OnPageIndexChanging="DgvSupportingDocs_PageIndexChanging" AllowPaging="true" />
<asp:Label ID="lblFileURL" runat="server" />
<asp:Label ID="label1" runat="server" />
<asp:Label ID="lblItemType" runat="server" />
</asp:Content>
