<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageLicensesByProduct, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvActivatedLicense" runat="server" OnRowDataBound="DgvActivatedLicense_RowDataBound" OnRowCommand="DgvActivatedLicense_RowCommand" OnPageIndexChanging="DgvActivatedLicense_PageIndexChanging" AllowPaging="true" />
<asp:GridView ID="dgvAssignedUsers" runat="server" OnRowDataBound="DgvAssignedUsers_RowDataBound" OnSorting="DgvAssignedUsers_Sorting" OnPageIndexChanging="DgvAssignedUsers_OnPageIndexChanged" AllowPaging="true" AllowSorting="true" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
<asp:ListBox ID="lstActivation" runat="server" />
<input type="hidden" id="hidPID" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<input type="hidden" id="hidUID" runat="server" />
<asp:Button ID="btnSave" runat="server" OnClick="OnbtnSave_click" />
<asp:Label ID="lblNoUsers" runat="server" />
<input type="hidden" id="hidLicenseActivationID" runat="server" />
<input type="hidden" id="hidSelectedRowIndex" runat="server" />
<asp:Label ID="lblNoLicenses" runat="server" />
</asp:Content>
