<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageLicensesByActivation, Talberen.ralneDor.ApplicationPages" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvActivatedLicense" runat="server" OnRowDataBound="DgvActivatedLicense_RowDataBound" OnPageIndexChanging="DgvActivatedLicense_PageIndexChanging" OnRowCommand="DgvActivatedLicense_RowCommand" OnRowCancelingEdit="DgvActivatedLicense_RowCancelingEdit" OnRowEditing="DgvActivatedLicense_RowEditing" OnRowUpdating="DgvActivatedLicense_RowUpdating" OnRowDeleting="DgvActivatedLicense_RowDeleting" OnSorting="DgvActivatedLicense_Sorting" AllowPaging="true" AllowSorting="true" />
<asp:GridView ID="dgvAssignedUsers" runat="server" OnPageIndexChanging="DgvAssignedUsers_OnPageIndexChanging" OnRowDataBound="DgvAssignedUsers_RowDataBound" AllowPaging="true" />
<asp:ListBox ID="lstProducts" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:Label ID="lblAssignedUsers" runat="server" />
<asp:Label ID="lblActivationLicences" runat="server" />
<asp:Button ID="btnAdd" runat="server" OnClick="BtnAdd_Click" />
<asp:Button ID="btnSaveTop" runat="server" OnClick="BtnSave_Click" />
<asp:Button ID="btnSaveBottom" runat="server" OnClick="BtnSave_Click" />
<input type="hidden" id="txtDirtyRowsUser" runat="server" />
<input type="hidden" id="hidSelectedIndex" runat="server" />
<SharePoint:PeopleEditor ID="pplEditor" runat="server" />
</asp:Content>
