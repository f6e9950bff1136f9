<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.Administration, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:LinkButton ID="lbtnPreRequisites" runat="server" OnClick="OnlbtnPreRequisites_click" />
<img id="imgPreRequisites" runat="server" />
<asp:HyperLink ID="hlnkLogSettings" runat="server" />
<img id="imgLogSettings" runat="server" />
<asp:HyperLink ID="hlnkActivateLicenses" runat="server" />
<img id="imgActivateLicenses" runat="server" />
<asp:HyperLink ID="hlnkManageLicenses" runat="server" />
<img id="imgManageLicenses" runat="server" />
<asp:HyperLink ID="hlnkLicenseStatus" runat="server" />
<img id="imgLicenseStatus" runat="server" />
<asp:HyperLink ID="hlnkManageLDAPConn" runat="server" />
<asp:HyperLink ID="hlnkBackupRestore" runat="server" />
<asp:HyperLink ID="hlnkWorkflowConfig" runat="server" />
<asp:HyperLink ID="hlnkWorkflowadminsite" runat="server" />
<img id="imgManageLDAPConn" runat="server" />
<asp:HyperLink ID="hlnkManageSAPCredentials" runat="server" />
<asp:LinkButton ID="lnkRestoreCentralWorkflows" runat="server" OnClick="OnLinkRestoreCentralWorkflows_Click" />
<asp:HyperLink ID="hlnkTransactionReports" runat="server" />
<asp:HyperLink ID="hlnkQueryReports" runat="server" />
<asp:HyperLink ID="hlnkFormsReports" runat="server" />
<asp:HyperLink ID="hlnkAuditConfig" runat="server" />
<asp:HyperLink ID="hlnkAuditLogViewer" runat="server" />
<asp:HyperLink ID="hlnkRolesByUsers" runat="server" />
<img id="imgManageSAPCredentials" runat="server" />
<asp:HyperLink ID="hlnkAdminAuditReport" runat="server" />
<asp:HyperLink ID="hlnManageApplicationSettings" runat="server" />
<asp:HyperLink ID="hlnManageMasterPages" runat="server" />
<asp:HyperLink ID="hlnEmailTemplates" runat="server" />
<asp:HyperLink ID="hlnManageScheduledJobs" runat="server" />
<asp:HyperLink ID="hlnTimerJobHistory" runat="server" />
<asp:HyperLink ID="hlnkDBConnConfig" runat="server" />
<asp:Label ID="lblSiteURL2" runat="server" />
<asp:Label ID="lblMoblieSiteURL2" runat="server" />
<asp:Label ID="lblVersion2" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:Label ID="lblBuildVersion" runat="server" />
<asp:Label ID="lblProdVersion" runat="server" />
<asp:LinkButton ID="lbtnBack" runat="server" />
<img id="imgWorkflowAdminSite" runat="server" />
<div id="divCommonLinks" runat="server"></div>
<div id="divCommonLinks2" runat="server"></div>
<div id="divSAPCredentials" runat="server"></div>
<div id="divSiteAdminCentralAdmin" runat="server"></div>
<div id="divCentralAdmin" runat="server"></div>
<div id="divLicAdmin" runat="server"></div>
<div id="divCentralReports" runat="server"></div>
<div id="divSiteAdmin" runat="server"></div>
<div id="divAuditConfigLnk" runat="server"></div>
<div id="divRptLinks" runat="server"></div>
<div id="divTalberenServerLinks" runat="server"></div>
<div id="divTalberenServerCommonLinks" runat="server"></div>
<div id="divTalbeRenHeader" runat="server"></div>
<asp:HyperLink ID="hlnkTxPolicies" runat="server" />
<img id="imgTxPolicies" runat="server" />
<asp:HyperLink ID="hlnkTxPreferences" runat="server" />
<img id="imgTxPreferences" runat="server" />
<asp:HyperLink ID="hlnkTxApplicationServers" runat="server" />
<img id="imgTxApplicationServers" runat="server" />
<asp:HyperLink ID="hlnkTxManageClientFeatures" runat="server" />
<img id="imgTxManageClientFeatures" runat="server" />
<asp:HyperLink ID="hlnkServerRunnerConfig" runat="server" />
<img id="imgServerRunnerConfig" runat="server" />
<asp:HyperLink ID="hlnkServerRunnerWebServices" runat="server" />
<img id="imgServerRunnerWebServices" runat="server" />
<asp:HyperLink ID="hlnkManageTxDevRole" runat="server" />
<img id="imgManageTxDevRole" runat="server" />
<asp:HyperLink ID="hlnkTxROIChart" runat="server" />
<div id="divTxLinks" runat="server"></div>
<asp:HyperLink ID="hlnkQsPolicies" runat="server" />
<img id="imgQsPolicies" runat="server" />
<asp:HyperLink ID="hlnkQsPreferences" runat="server" />
<img id="imgQsPreferences" runat="server" />
<asp:HyperLink ID="hlnkQsApplicationServers" runat="server" />
<img id="imgQsApplicationServers" runat="server" />
<asp:HyperLink ID="hlnkQsSystemUsageLevels" runat="server" />
<img id="imgQsSystemUsageLevels" runat="server" />
<asp:HyperLink ID="hlnkQsDevProfLevels" runat="server" />
<img id="imgQsDevProfLevels" runat="server" />
<asp:HyperLink ID="hlnkQsAuthFields" runat="server" />
<asp:HyperLink ID="hlnTalberenServerQuery" runat="server" />
<asp:HyperLink ID="hlnkManageQsDevRole" runat="server" />
<div id="divQsLinks" runat="server"></div>
</asp:Content>
