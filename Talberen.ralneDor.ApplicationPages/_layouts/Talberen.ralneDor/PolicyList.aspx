<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.PolicyList, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<SharePoint:SPGridView ID="grdAppSettings" runat="server" OnPageIndexChanging="GrdAppSettings_PageIndexChanging" OnRowDataBound="GrdAppSettings_RowDataBound" AllowPaging="true" />
</asp:Content>
