namespace ComposerFormPackager.WFServices {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WFServicesSoap", Namespace="http:/homeserver/WFServices/")]
    public class WFServices : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetAccessTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAppRedirectOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTalberenWorkflowVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback fetchDesignOperationCompleted;
        
        private System.Threading.SendOrPostCallback obsoleteDesignOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateNameTemplateOperationCompleted;
        
        private System.Threading.SendOrPostCallback retrieveNameTemplatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback uploadActorGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback getActorGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback uploadProcessDefinitionOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContextSitesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPluginRegistryOperationCompleted;
        
        private System.Threading.SendOrPostCallback submitSolutionOperationCompleted;

        private System.Threading.SendOrPostCallback submitComposerSolutionOperationCompleted;

        private System.Threading.SendOrPostCallback getSolutionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getComposerSolutionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback retrieveSolutionOperationCompleted;
        
        private System.Threading.SendOrPostCallback retrieveComposerSolutionOperationCompleted;
        
        private System.Threading.SendOrPostCallback publishSolutionOperationCompleted;
        
        private System.Threading.SendOrPostCallback publishFormOperationCompleted;
        
        private System.Threading.SendOrPostCallback getDocLibMetaDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContextRolesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContextDocLibsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContextUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAllProcDefOperationCompleted;
        
        private System.Threading.SendOrPostCallback getEnvironmentDescriptionOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAllUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTaskListItemsForUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTaskListItemsForUserAsXMLOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTaskListItemsForUserAsXML1OperationCompleted;
        
        private System.Threading.SendOrPostCallback getTaskListItemsForSharePointItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback getProcessListItemsForUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback getProcessListItemsForUserForMobileOperationCompleted;
        
        private System.Threading.SendOrPostCallback storeWebServiceDefinitionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback publishComposerFormAndWorkflowOperationCompleted;
        
        private System.Threading.SendOrPostCallback getFieldPacksOperationCompleted;
        
        private System.Threading.SendOrPostCallback publishFieldPackOperationCompleted;
        
        private System.Threading.SendOrPostCallback getFieldPackOperationCompleted;
        
        private System.Threading.SendOrPostCallback getFieldPackHistoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback addFieldPackReferencesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getFieldPackReferencesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getDataConnectionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback storeDataConnectionOperationCompleted;
        
        private System.Threading.SendOrPostCallback addDataConnectionReferencesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getDataConnectionReferencesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCamlQueryOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public WFServices() {
            this.Url = global::MelriTro.ComposerFormPackager.Properties.Settings.Default.Talberen_ComposerFormPackager_WFServices_WFServices;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event GetAccessTokenCompletedEventHandler GetAccessTokenCompleted;
        
        /// <remarks/>
        public event GetAppRedirectCompletedEventHandler GetAppRedirectCompleted;
        
        /// <remarks/>
        public event GetTalberenWorkflowVersionCompletedEventHandler GetTalberenWorkflowVersionCompleted;
        
        /// <remarks/>
        public event fetchDesignCompletedEventHandler fetchDesignCompleted;
        
        /// <remarks/>
        public event obsoleteDesignCompletedEventHandler obsoleteDesignCompleted;
        
        /// <remarks/>
        public event updateNameTemplateCompletedEventHandler updateNameTemplateCompleted;
        
        /// <remarks/>
        public event retrieveNameTemplatesCompletedEventHandler retrieveNameTemplatesCompleted;
        
        /// <remarks/>
        public event uploadActorGroupCompletedEventHandler uploadActorGroupCompleted;
        
        /// <remarks/>
        public event getActorGroupCompletedEventHandler getActorGroupCompleted;
        
        /// <remarks/>
        public event uploadProcessDefinitionCompletedEventHandler uploadProcessDefinitionCompleted;
        
        /// <remarks/>
        public event getContextSitesCompletedEventHandler getContextSitesCompleted;
        
        /// <remarks/>
        public event getPluginRegistryCompletedEventHandler getPluginRegistryCompleted;
        
        /// <remarks/>
        public event submitSolutionCompletedEventHandler submitSolutionCompleted;

        /// <remarks/>
        public event submitComposerSolutionCompletedEventHandler submitComposerSolutionCompleted;

        /// <remarks/>
        public event getSolutionsCompletedEventHandler getSolutionsCompleted;
        
        /// <remarks/>
        public event getComposerSolutionsCompletedEventHandler getComposerSolutionsCompleted;
        
        /// <remarks/>
        public event retrieveSolutionCompletedEventHandler retrieveSolutionCompleted;
        
        /// <remarks/>
        public event retrieveComposerSolutionCompletedEventHandler retrieveComposerSolutionCompleted;
        
        /// <remarks/>
        public event publishSolutionCompletedEventHandler publishSolutionCompleted;
        
        /// <remarks/>
        public event publishFormCompletedEventHandler publishFormCompleted;
        
        /// <remarks/>
        public event getDocLibMetaDataCompletedEventHandler getDocLibMetaDataCompleted;
        
        /// <remarks/>
        public event getContextRolesCompletedEventHandler getContextRolesCompleted;
        
        /// <remarks/>
        public event getContextDocLibsCompletedEventHandler getContextDocLibsCompleted;
        
        /// <remarks/>
        public event getContextUsersCompletedEventHandler getContextUsersCompleted;
        
        /// <remarks/>
        public event getAllProcDefCompletedEventHandler getAllProcDefCompleted;
        
        /// <remarks/>
        public event getEnvironmentDescriptionCompletedEventHandler getEnvironmentDescriptionCompleted;
        
        /// <remarks/>
        public event getAllUsersCompletedEventHandler getAllUsersCompleted;
        
        /// <remarks/>
        public event getTaskListItemsForUserCompletedEventHandler getTaskListItemsForUserCompleted;
        
        /// <remarks/>
        public event getTaskListItemsForUserAsXMLCompletedEventHandler getTaskListItemsForUserAsXMLCompleted;
        
        /// <remarks/>
        public event getTaskListItemsForUserAsXML1CompletedEventHandler getTaskListItemsForUserAsXML1Completed;
        
        /// <remarks/>
        public event getTaskListItemsForSharePointItemCompletedEventHandler getTaskListItemsForSharePointItemCompleted;
        
        /// <remarks/>
        public event getProcessListItemsForUserCompletedEventHandler getProcessListItemsForUserCompleted;
        
        /// <remarks/>
        public event getProcessListItemsForUserForMobileCompletedEventHandler getProcessListItemsForUserForMobileCompleted;
        
        /// <remarks/>
        public event storeWebServiceDefinitionsCompletedEventHandler storeWebServiceDefinitionsCompleted;
        
        /// <remarks/>
        public event publishComposerFormAndWorkflowCompletedEventHandler publishComposerFormAndWorkflowCompleted;
        
        /// <remarks/>
        public event getFieldPacksCompletedEventHandler getFieldPacksCompleted;
        
        /// <remarks/>
        public event publishFieldPackCompletedEventHandler publishFieldPackCompleted;
        
        /// <remarks/>
        public event getFieldPackCompletedEventHandler getFieldPackCompleted;
        
        /// <remarks/>
        public event getFieldPackHistoryCompletedEventHandler getFieldPackHistoryCompleted;
        
        /// <remarks/>
        public event addFieldPackReferencesCompletedEventHandler addFieldPackReferencesCompleted;
        
        /// <remarks/>
        public event getFieldPackReferencesCompletedEventHandler getFieldPackReferencesCompleted;
        
        /// <remarks/>
        public event getDataConnectionsCompletedEventHandler getDataConnectionsCompleted;
        
        /// <remarks/>
        public event storeDataConnectionCompletedEventHandler storeDataConnectionCompleted;
        
        /// <remarks/>
        public event addDataConnectionReferencesCompletedEventHandler addDataConnectionReferencesCompleted;
        
        /// <remarks/>
        public event getDataConnectionReferencesCompletedEventHandler getDataConnectionReferencesCompleted;
        
        /// <remarks/>
        public event GetCamlQueryCompletedEventHandler GetCamlQueryCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/GetAccessToken", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAccessToken(string ContextToken) {
            object[] results = this.Invoke("GetAccessToken", new object[] {
                        ContextToken});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetAccessTokenAsync(string ContextToken) {
            this.GetAccessTokenAsync(ContextToken, null);
        }
        
        /// <remarks/>
        public void GetAccessTokenAsync(string ContextToken, object userState) {
            if ((this.GetAccessTokenOperationCompleted == null)) {
                this.GetAccessTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAccessTokenOperationCompleted);
            }
            this.InvokeAsync("GetAccessToken", new object[] {
                        ContextToken}, this.GetAccessTokenOperationCompleted, userState);
        }
        
        private void OnGetAccessTokenOperationCompleted(object arg) {
            if ((this.GetAccessTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAccessTokenCompleted(this, new GetAccessTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/GetAppRedirect", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAppRedirect() {
            object[] results = this.Invoke("GetAppRedirect", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetAppRedirectAsync() {
            this.GetAppRedirectAsync(null);
        }
        
        /// <remarks/>
        public void GetAppRedirectAsync(object userState) {
            if ((this.GetAppRedirectOperationCompleted == null)) {
                this.GetAppRedirectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAppRedirectOperationCompleted);
            }
            this.InvokeAsync("GetAppRedirect", new object[0], this.GetAppRedirectOperationCompleted, userState);
        }
        
        private void OnGetAppRedirectOperationCompleted(object arg) {
            if ((this.GetAppRedirectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAppRedirectCompleted(this, new GetAppRedirectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/GetTalberenWorkflowVersion", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTalberenWorkflowVersion() {
            object[] results = this.Invoke("GetTalberenWorkflowVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetTalberenWorkflowVersionAsync() {
            this.GetTalberenWorkflowVersionAsync(null);
        }
        
        /// <remarks/>
        public void GetTalberenWorkflowVersionAsync(object userState) {
            if ((this.GetTalberenWorkflowVersionOperationCompleted == null)) {
                this.GetTalberenWorkflowVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTalberenWorkflowVersionOperationCompleted);
            }
            this.InvokeAsync("GetTalberenWorkflowVersion", new object[0], this.GetTalberenWorkflowVersionOperationCompleted, userState);
        }
        
        private void OnGetTalberenWorkflowVersionOperationCompleted(object arg) {
            if ((this.GetTalberenWorkflowVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTalberenWorkflowVersionCompleted(this, new GetTalberenWorkflowVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/fetchDesign", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode fetchDesign(string context, long id) {
            object[] results = this.Invoke("fetchDesign", new object[] {
                        context,
                        id});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        public void fetchDesignAsync(string context, long id) {
            this.fetchDesignAsync(context, id, null);
        }
        
        /// <remarks/>
        public void fetchDesignAsync(string context, long id, object userState) {
            if ((this.fetchDesignOperationCompleted == null)) {
                this.fetchDesignOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfetchDesignOperationCompleted);
            }
            this.InvokeAsync("fetchDesign", new object[] {
                        context,
                        id}, this.fetchDesignOperationCompleted, userState);
        }
        
        private void OnfetchDesignOperationCompleted(object arg) {
            if ((this.fetchDesignCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.fetchDesignCompleted(this, new fetchDesignCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/obsoleteDesign", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void obsoleteDesign(string context, long id) {
            this.Invoke("obsoleteDesign", new object[] {
                        context,
                        id});
        }
        
        /// <remarks/>
        public void obsoleteDesignAsync(string context, long id) {
            this.obsoleteDesignAsync(context, id, null);
        }
        
        /// <remarks/>
        public void obsoleteDesignAsync(string context, long id, object userState) {
            if ((this.obsoleteDesignOperationCompleted == null)) {
                this.obsoleteDesignOperationCompleted = new System.Threading.SendOrPostCallback(this.OnobsoleteDesignOperationCompleted);
            }
            this.InvokeAsync("obsoleteDesign", new object[] {
                        context,
                        id}, this.obsoleteDesignOperationCompleted, userState);
        }
        
        private void OnobsoleteDesignOperationCompleted(object arg) {
            if ((this.obsoleteDesignCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.obsoleteDesignCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/updateNameTemplate", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public long updateNameTemplate(long id, string name, string template, string seedValue) {
            object[] results = this.Invoke("updateNameTemplate", new object[] {
                        id,
                        name,
                        template,
                        seedValue});
            return ((long)(results[0]));
        }
        
        /// <remarks/>
        public void updateNameTemplateAsync(long id, string name, string template, string seedValue) {
            this.updateNameTemplateAsync(id, name, template, seedValue, null);
        }
        
        /// <remarks/>
        public void updateNameTemplateAsync(long id, string name, string template, string seedValue, object userState) {
            if ((this.updateNameTemplateOperationCompleted == null)) {
                this.updateNameTemplateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateNameTemplateOperationCompleted);
            }
            this.InvokeAsync("updateNameTemplate", new object[] {
                        id,
                        name,
                        template,
                        seedValue}, this.updateNameTemplateOperationCompleted, userState);
        }
        
        private void OnupdateNameTemplateOperationCompleted(object arg) {
            if ((this.updateNameTemplateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateNameTemplateCompleted(this, new updateNameTemplateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/retrieveNameTemplates", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet retrieveNameTemplates() {
            object[] results = this.Invoke("retrieveNameTemplates", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void retrieveNameTemplatesAsync() {
            this.retrieveNameTemplatesAsync(null);
        }
        
        /// <remarks/>
        public void retrieveNameTemplatesAsync(object userState) {
            if ((this.retrieveNameTemplatesOperationCompleted == null)) {
                this.retrieveNameTemplatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnretrieveNameTemplatesOperationCompleted);
            }
            this.InvokeAsync("retrieveNameTemplates", new object[0], this.retrieveNameTemplatesOperationCompleted, userState);
        }
        
        private void OnretrieveNameTemplatesOperationCompleted(object arg) {
            if ((this.retrieveNameTemplatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.retrieveNameTemplatesCompleted(this, new retrieveNameTemplatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/uploadActorGroup", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void uploadActorGroup(System.Xml.XmlNode node) {
            this.Invoke("uploadActorGroup", new object[] {
                        node});
        }
        
        /// <remarks/>
        public void uploadActorGroupAsync(System.Xml.XmlNode node) {
            this.uploadActorGroupAsync(node, null);
        }
        
        /// <remarks/>
        public void uploadActorGroupAsync(System.Xml.XmlNode node, object userState) {
            if ((this.uploadActorGroupOperationCompleted == null)) {
                this.uploadActorGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuploadActorGroupOperationCompleted);
            }
            this.InvokeAsync("uploadActorGroup", new object[] {
                        node}, this.uploadActorGroupOperationCompleted, userState);
        }
        
        private void OnuploadActorGroupOperationCompleted(object arg) {
            if ((this.uploadActorGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.uploadActorGroupCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getActorGroup", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getActorGroup(string listName, string theDefName) {
            object[] results = this.Invoke("getActorGroup", new object[] {
                        listName,
                        theDefName});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getActorGroupAsync(string listName, string theDefName) {
            this.getActorGroupAsync(listName, theDefName, null);
        }
        
        /// <remarks/>
        public void getActorGroupAsync(string listName, string theDefName, object userState) {
            if ((this.getActorGroupOperationCompleted == null)) {
                this.getActorGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetActorGroupOperationCompleted);
            }
            this.InvokeAsync("getActorGroup", new object[] {
                        listName,
                        theDefName}, this.getActorGroupOperationCompleted, userState);
        }
        
        private void OngetActorGroupOperationCompleted(object arg) {
            if ((this.getActorGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getActorGroupCompleted(this, new getActorGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/uploadProcessDefinition", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string uploadProcessDefinition(string siteGuid, string webGuid, string listName, string procName, System.Xml.XmlNode node, string theWorkflowGraphicPackage) {
            object[] results = this.Invoke("uploadProcessDefinition", new object[] {
                        siteGuid,
                        webGuid,
                        listName,
                        procName,
                        node,
                        theWorkflowGraphicPackage});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void uploadProcessDefinitionAsync(string siteGuid, string webGuid, string listName, string procName, System.Xml.XmlNode node, string theWorkflowGraphicPackage) {
            this.uploadProcessDefinitionAsync(siteGuid, webGuid, listName, procName, node, theWorkflowGraphicPackage, null);
        }
        
        /// <remarks/>
        public void uploadProcessDefinitionAsync(string siteGuid, string webGuid, string listName, string procName, System.Xml.XmlNode node, string theWorkflowGraphicPackage, object userState) {
            if ((this.uploadProcessDefinitionOperationCompleted == null)) {
                this.uploadProcessDefinitionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuploadProcessDefinitionOperationCompleted);
            }
            this.InvokeAsync("uploadProcessDefinition", new object[] {
                        siteGuid,
                        webGuid,
                        listName,
                        procName,
                        node,
                        theWorkflowGraphicPackage}, this.uploadProcessDefinitionOperationCompleted, userState);
        }
        
        private void OnuploadProcessDefinitionOperationCompleted(object arg) {
            if ((this.uploadProcessDefinitionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.uploadProcessDefinitionCompleted(this, new uploadProcessDefinitionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getContextSites", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getContextSites(string[] theAuxiliarySites) {
            object[] results = this.Invoke("getContextSites", new object[] {
                        theAuxiliarySites});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getContextSitesAsync(string[] theAuxiliarySites) {
            this.getContextSitesAsync(theAuxiliarySites, null);
        }
        
        /// <remarks/>
        public void getContextSitesAsync(string[] theAuxiliarySites, object userState) {
            if ((this.getContextSitesOperationCompleted == null)) {
                this.getContextSitesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContextSitesOperationCompleted);
            }
            this.InvokeAsync("getContextSites", new object[] {
                        theAuxiliarySites}, this.getContextSitesOperationCompleted, userState);
        }
        
        private void OngetContextSitesOperationCompleted(object arg) {
            if ((this.getContextSitesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContextSitesCompleted(this, new getContextSitesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getPluginRegistry", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getPluginRegistry() {
            object[] results = this.Invoke("getPluginRegistry", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getPluginRegistryAsync() {
            this.getPluginRegistryAsync(null);
        }
        
        /// <remarks/>
        public void getPluginRegistryAsync(object userState) {
            if ((this.getPluginRegistryOperationCompleted == null)) {
                this.getPluginRegistryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPluginRegistryOperationCompleted);
            }
            this.InvokeAsync("getPluginRegistry", new object[0], this.getPluginRegistryOperationCompleted, userState);
        }
        
        private void OngetPluginRegistryOperationCompleted(object arg) {
            if ((this.getPluginRegistryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPluginRegistryCompleted(this, new getPluginRegistryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/submitSolution", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int submitSolution(string libraryName, string solutionName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] solutionFile) {
            object[] results = this.Invoke("submitSolution", new object[] {
                        libraryName,
                        solutionName,
                        solutionFile});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void submitSolutionAsync(string libraryName, string solutionName, byte[] solutionFile) {
            this.submitSolutionAsync(libraryName, solutionName, solutionFile, null);
        }
        
        /// <remarks/>
        public void submitSolutionAsync(string libraryName, string solutionName, byte[] solutionFile, object userState) {
            if ((this.submitSolutionOperationCompleted == null)) {
                this.submitSolutionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsubmitSolutionOperationCompleted);
            }
            this.InvokeAsync("submitSolution", new object[] {
                        libraryName,
                        solutionName,
                        solutionFile}, this.submitSolutionOperationCompleted, userState);
        }
        
        private void OnsubmitSolutionOperationCompleted(object arg) {
            if ((this.submitSolutionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.submitSolutionCompleted(this, new submitSolutionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/submitComposerSolution", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet submitComposerSolution(string libraryName, string solutionName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] solutionFile) {
            object[] results = this.Invoke("submitComposerSolution", new object[] {
                        libraryName,
                        solutionName,
                        solutionFile});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void submitComposerSolutionAsync(string libraryName, string solutionName, byte[] solutionFile) {
            this.submitComposerSolutionAsync(libraryName, solutionName, solutionFile, null);
        }
        
        /// <remarks/>
        public void submitComposerSolutionAsync(string libraryName, string solutionName, byte[] solutionFile, object userState) {
            if ((this.submitComposerSolutionOperationCompleted == null)) {
                this.submitComposerSolutionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsubmitComposerSolutionOperationCompleted);
            }
            this.InvokeAsync("submitComposerSolution", new object[] {
                        libraryName,
                        solutionName,
                        solutionFile}, this.submitComposerSolutionOperationCompleted, userState);
        }
        
        private void OnsubmitComposerSolutionOperationCompleted(object arg) {
            if ((this.submitComposerSolutionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.submitComposerSolutionCompleted(this, new submitComposerSolutionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getSolutions", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getSolutions(string libraryName) {
            object[] results = this.Invoke("getSolutions", new object[] {
                        libraryName});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getSolutionsAsync(string libraryName) {
            this.getSolutionsAsync(libraryName, null);
        }
        
        /// <remarks/>
        public void getSolutionsAsync(string libraryName, object userState) {
            if ((this.getSolutionsOperationCompleted == null)) {
                this.getSolutionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSolutionsOperationCompleted);
            }
            this.InvokeAsync("getSolutions", new object[] {
                        libraryName}, this.getSolutionsOperationCompleted, userState);
        }
        
        private void OngetSolutionsOperationCompleted(object arg) {
            if ((this.getSolutionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSolutionsCompleted(this, new getSolutionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getComposerSolutions", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getComposerSolutions(string libraryName) {
            object[] results = this.Invoke("getComposerSolutions", new object[] {
                        libraryName});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getComposerSolutionsAsync(string libraryName) {
            this.getComposerSolutionsAsync(libraryName, null);
        }
        
        /// <remarks/>
        public void getComposerSolutionsAsync(string libraryName, object userState) {
            if ((this.getComposerSolutionsOperationCompleted == null)) {
                this.getComposerSolutionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetComposerSolutionsOperationCompleted);
            }
            this.InvokeAsync("getComposerSolutions", new object[] {
                        libraryName}, this.getComposerSolutionsOperationCompleted, userState);
        }
        
        private void OngetComposerSolutionsOperationCompleted(object arg) {
            if ((this.getComposerSolutionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getComposerSolutionsCompleted(this, new getComposerSolutionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/retrieveSolution", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("retrieveComposerSolutionResult", DataType="base64Binary")]
        public byte[] retrieveSolution(string libraryName, string solutionName) {
            object[] results = this.Invoke("retrieveSolution", new object[] {
                        libraryName,
                        solutionName});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void retrieveSolutionAsync(string libraryName, string solutionName) {
            this.retrieveSolutionAsync(libraryName, solutionName, null);
        }
        
        /// <remarks/>
        public void retrieveSolutionAsync(string libraryName, string solutionName, object userState) {
            if ((this.retrieveSolutionOperationCompleted == null)) {
                this.retrieveSolutionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnretrieveSolutionOperationCompleted);
            }
            this.InvokeAsync("retrieveSolution", new object[] {
                        libraryName,
                        solutionName}, this.retrieveSolutionOperationCompleted, userState);
        }
        
        private void OnretrieveSolutionOperationCompleted(object arg) {
            if ((this.retrieveSolutionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.retrieveSolutionCompleted(this, new retrieveSolutionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/retrieveComposerSolution", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] retrieveComposerSolution(string libraryName, string solutionName) {
            object[] results = this.Invoke("retrieveComposerSolution", new object[] {
                        libraryName,
                        solutionName});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void retrieveComposerSolutionAsync(string libraryName, string solutionName) {
            this.retrieveComposerSolutionAsync(libraryName, solutionName, null);
        }
        
        /// <remarks/>
        public void retrieveComposerSolutionAsync(string libraryName, string solutionName, object userState) {
            if ((this.retrieveComposerSolutionOperationCompleted == null)) {
                this.retrieveComposerSolutionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnretrieveComposerSolutionOperationCompleted);
            }
            this.InvokeAsync("retrieveComposerSolution", new object[] {
                        libraryName,
                        solutionName}, this.retrieveComposerSolutionOperationCompleted, userState);
        }
        
        private void OnretrieveComposerSolutionOperationCompleted(object arg) {
            if ((this.retrieveComposerSolutionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.retrieveComposerSolutionCompleted(this, new retrieveComposerSolutionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/publishSolution", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int publishSolution(string context, string solutionName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] solutionFile, bool readOnly, bool asyncPreProcess, string theWorkflowGraphicPackage) {
            object[] results = this.Invoke("publishSolution", new object[] {
                        context,
                        solutionName,
                        solutionFile,
                        readOnly,
                        asyncPreProcess,
                        theWorkflowGraphicPackage});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void publishSolutionAsync(string context, string solutionName, byte[] solutionFile, bool readOnly, bool asyncPreProcess, string theWorkflowGraphicPackage) {
            this.publishSolutionAsync(context, solutionName, solutionFile, readOnly, asyncPreProcess, theWorkflowGraphicPackage, null);
        }
        
        /// <remarks/>
        public void publishSolutionAsync(string context, string solutionName, byte[] solutionFile, bool readOnly, bool asyncPreProcess, string theWorkflowGraphicPackage, object userState) {
            if ((this.publishSolutionOperationCompleted == null)) {
                this.publishSolutionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpublishSolutionOperationCompleted);
            }
            this.InvokeAsync("publishSolution", new object[] {
                        context,
                        solutionName,
                        solutionFile,
                        readOnly,
                        asyncPreProcess,
                        theWorkflowGraphicPackage}, this.publishSolutionOperationCompleted, userState);
        }
        
        private void OnpublishSolutionOperationCompleted(object arg) {
            if ((this.publishSolutionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.publishSolutionCompleted(this, new publishSolutionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/publishForm", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int publishForm(string context, string formName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] xsnFile, bool readOnly, string[] formMapKeys, string[] formMapValues, bool asyncPreProcess) {
            object[] results = this.Invoke("publishForm", new object[] {
                        context,
                        formName,
                        xsnFile,
                        readOnly,
                        formMapKeys,
                        formMapValues,
                        asyncPreProcess});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void publishFormAsync(string context, string formName, byte[] xsnFile, bool readOnly, string[] formMapKeys, string[] formMapValues, bool asyncPreProcess) {
            this.publishFormAsync(context, formName, xsnFile, readOnly, formMapKeys, formMapValues, asyncPreProcess, null);
        }
        
        /// <remarks/>
        public void publishFormAsync(string context, string formName, byte[] xsnFile, bool readOnly, string[] formMapKeys, string[] formMapValues, bool asyncPreProcess, object userState) {
            if ((this.publishFormOperationCompleted == null)) {
                this.publishFormOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpublishFormOperationCompleted);
            }
            this.InvokeAsync("publishForm", new object[] {
                        context,
                        formName,
                        xsnFile,
                        readOnly,
                        formMapKeys,
                        formMapValues,
                        asyncPreProcess}, this.publishFormOperationCompleted, userState);
        }
        
        private void OnpublishFormOperationCompleted(object arg) {
            if ((this.publishFormCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.publishFormCompleted(this, new publishFormCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getDocLibMetaData", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getDocLibMetaData(string docTitle) {
            object[] results = this.Invoke("getDocLibMetaData", new object[] {
                        docTitle});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getDocLibMetaDataAsync(string docTitle) {
            this.getDocLibMetaDataAsync(docTitle, null);
        }
        
        /// <remarks/>
        public void getDocLibMetaDataAsync(string docTitle, object userState) {
            if ((this.getDocLibMetaDataOperationCompleted == null)) {
                this.getDocLibMetaDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDocLibMetaDataOperationCompleted);
            }
            this.InvokeAsync("getDocLibMetaData", new object[] {
                        docTitle}, this.getDocLibMetaDataOperationCompleted, userState);
        }
        
        private void OngetDocLibMetaDataOperationCompleted(object arg) {
            if ((this.getDocLibMetaDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getDocLibMetaDataCompleted(this, new getDocLibMetaDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getContextRoles", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getContextRoles(string context) {
            object[] results = this.Invoke("getContextRoles", new object[] {
                        context});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getContextRolesAsync(string context) {
            this.getContextRolesAsync(context, null);
        }
        
        /// <remarks/>
        public void getContextRolesAsync(string context, object userState) {
            if ((this.getContextRolesOperationCompleted == null)) {
                this.getContextRolesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContextRolesOperationCompleted);
            }
            this.InvokeAsync("getContextRoles", new object[] {
                        context}, this.getContextRolesOperationCompleted, userState);
        }
        
        private void OngetContextRolesOperationCompleted(object arg) {
            if ((this.getContextRolesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContextRolesCompleted(this, new getContextRolesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getContextDocLibs", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getContextDocLibs(string context) {
            object[] results = this.Invoke("getContextDocLibs", new object[] {
                        context});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getContextDocLibsAsync(string context) {
            this.getContextDocLibsAsync(context, null);
        }
        
        /// <remarks/>
        public void getContextDocLibsAsync(string context, object userState) {
            if ((this.getContextDocLibsOperationCompleted == null)) {
                this.getContextDocLibsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContextDocLibsOperationCompleted);
            }
            this.InvokeAsync("getContextDocLibs", new object[] {
                        context}, this.getContextDocLibsOperationCompleted, userState);
        }
        
        private void OngetContextDocLibsOperationCompleted(object arg) {
            if ((this.getContextDocLibsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContextDocLibsCompleted(this, new getContextDocLibsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getContextUsers", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getContextUsers(string context) {
            object[] results = this.Invoke("getContextUsers", new object[] {
                        context});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getContextUsersAsync(string context) {
            this.getContextUsersAsync(context, null);
        }
        
        /// <remarks/>
        public void getContextUsersAsync(string context, object userState) {
            if ((this.getContextUsersOperationCompleted == null)) {
                this.getContextUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContextUsersOperationCompleted);
            }
            this.InvokeAsync("getContextUsers", new object[] {
                        context}, this.getContextUsersOperationCompleted, userState);
        }
        
        private void OngetContextUsersOperationCompleted(object arg) {
            if ((this.getContextUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContextUsersCompleted(this, new getContextUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getAllProcDef", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getAllProcDef(string context) {
            object[] results = this.Invoke("getAllProcDef", new object[] {
                        context});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getAllProcDefAsync(string context) {
            this.getAllProcDefAsync(context, null);
        }
        
        /// <remarks/>
        public void getAllProcDefAsync(string context, object userState) {
            if ((this.getAllProcDefOperationCompleted == null)) {
                this.getAllProcDefOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllProcDefOperationCompleted);
            }
            this.InvokeAsync("getAllProcDef", new object[] {
                        context}, this.getAllProcDefOperationCompleted, userState);
        }
        
        private void OngetAllProcDefOperationCompleted(object arg) {
            if ((this.getAllProcDefCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAllProcDefCompleted(this, new getAllProcDefCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getEnvironmentDescription", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode getEnvironmentDescription() {
            object[] results = this.Invoke("getEnvironmentDescription", new object[0]);
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        public void getEnvironmentDescriptionAsync() {
            this.getEnvironmentDescriptionAsync(null);
        }
        
        /// <remarks/>
        public void getEnvironmentDescriptionAsync(object userState) {
            if ((this.getEnvironmentDescriptionOperationCompleted == null)) {
                this.getEnvironmentDescriptionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetEnvironmentDescriptionOperationCompleted);
            }
            this.InvokeAsync("getEnvironmentDescription", new object[0], this.getEnvironmentDescriptionOperationCompleted, userState);
        }
        
        private void OngetEnvironmentDescriptionOperationCompleted(object arg) {
            if ((this.getEnvironmentDescriptionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getEnvironmentDescriptionCompleted(this, new getEnvironmentDescriptionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getAllUsers", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getAllUsers(string theExclude, string theInclude) {
            object[] results = this.Invoke("getAllUsers", new object[] {
                        theExclude,
                        theInclude});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getAllUsersAsync(string theExclude, string theInclude) {
            this.getAllUsersAsync(theExclude, theInclude, null);
        }
        
        /// <remarks/>
        public void getAllUsersAsync(string theExclude, string theInclude, object userState) {
            if ((this.getAllUsersOperationCompleted == null)) {
                this.getAllUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllUsersOperationCompleted);
            }
            this.InvokeAsync("getAllUsers", new object[] {
                        theExclude,
                        theInclude}, this.getAllUsersOperationCompleted, userState);
        }
        
        private void OngetAllUsersOperationCompleted(object arg) {
            if ((this.getAllUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAllUsersCompleted(this, new getAllUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getTaskListItemsForUser", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getTaskListItemsForUser(string theUser) {
            object[] results = this.Invoke("getTaskListItemsForUser", new object[] {
                        theUser});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getTaskListItemsForUserAsync(string theUser) {
            this.getTaskListItemsForUserAsync(theUser, null);
        }
        
        /// <remarks/>
        public void getTaskListItemsForUserAsync(string theUser, object userState) {
            if ((this.getTaskListItemsForUserOperationCompleted == null)) {
                this.getTaskListItemsForUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTaskListItemsForUserOperationCompleted);
            }
            this.InvokeAsync("getTaskListItemsForUser", new object[] {
                        theUser}, this.getTaskListItemsForUserOperationCompleted, userState);
        }
        
        private void OngetTaskListItemsForUserOperationCompleted(object arg) {
            if ((this.getTaskListItemsForUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getTaskListItemsForUserCompleted(this, new getTaskListItemsForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getTaskListItemsForUserAsXML", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string getTaskListItemsForUserAsXML(string theUser, string theUrl) {
            object[] results = this.Invoke("getTaskListItemsForUserAsXML", new object[] {
                        theUser,
                        theUrl});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getTaskListItemsForUserAsXMLAsync(string theUser, string theUrl) {
            this.getTaskListItemsForUserAsXMLAsync(theUser, theUrl, null);
        }
        
        /// <remarks/>
        public void getTaskListItemsForUserAsXMLAsync(string theUser, string theUrl, object userState) {
            if ((this.getTaskListItemsForUserAsXMLOperationCompleted == null)) {
                this.getTaskListItemsForUserAsXMLOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTaskListItemsForUserAsXMLOperationCompleted);
            }
            this.InvokeAsync("getTaskListItemsForUserAsXML", new object[] {
                        theUser,
                        theUrl}, this.getTaskListItemsForUserAsXMLOperationCompleted, userState);
        }
        
        private void OngetTaskListItemsForUserAsXMLOperationCompleted(object arg) {
            if ((this.getTaskListItemsForUserAsXMLCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getTaskListItemsForUserAsXMLCompleted(this, new getTaskListItemsForUserAsXMLCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="getTaskListItemsForUserAsXML1")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getTaskListItemsForUserAsXMLWithoutUrl", RequestElementName="getTaskListItemsForUserAsXMLWithoutUrl", RequestNamespace="http:/homeserver/WFServices/", ResponseElementName="getTaskListItemsForUserAsXMLWithoutUrlResponse", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("getTaskListItemsForUserAsXMLWithoutUrlResult")]
        public string getTaskListItemsForUserAsXML(string theUser) {
            object[] results = this.Invoke("getTaskListItemsForUserAsXML1", new object[] {
                        theUser});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getTaskListItemsForUserAsXML1Async(string theUser) {
            this.getTaskListItemsForUserAsXML1Async(theUser, null);
        }
        
        /// <remarks/>
        public void getTaskListItemsForUserAsXML1Async(string theUser, object userState) {
            if ((this.getTaskListItemsForUserAsXML1OperationCompleted == null)) {
                this.getTaskListItemsForUserAsXML1OperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTaskListItemsForUserAsXML1OperationCompleted);
            }
            this.InvokeAsync("getTaskListItemsForUserAsXML1", new object[] {
                        theUser}, this.getTaskListItemsForUserAsXML1OperationCompleted, userState);
        }
        
        private void OngetTaskListItemsForUserAsXML1OperationCompleted(object arg) {
            if ((this.getTaskListItemsForUserAsXML1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getTaskListItemsForUserAsXML1Completed(this, new getTaskListItemsForUserAsXML1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getTaskListItemsForSharePointItem", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getTaskListItemsForSharePointItem(string theListGuid, string theItemId) {
            object[] results = this.Invoke("getTaskListItemsForSharePointItem", new object[] {
                        theListGuid,
                        theItemId});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getTaskListItemsForSharePointItemAsync(string theListGuid, string theItemId) {
            this.getTaskListItemsForSharePointItemAsync(theListGuid, theItemId, null);
        }
        
        /// <remarks/>
        public void getTaskListItemsForSharePointItemAsync(string theListGuid, string theItemId, object userState) {
            if ((this.getTaskListItemsForSharePointItemOperationCompleted == null)) {
                this.getTaskListItemsForSharePointItemOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTaskListItemsForSharePointItemOperationCompleted);
            }
            this.InvokeAsync("getTaskListItemsForSharePointItem", new object[] {
                        theListGuid,
                        theItemId}, this.getTaskListItemsForSharePointItemOperationCompleted, userState);
        }
        
        private void OngetTaskListItemsForSharePointItemOperationCompleted(object arg) {
            if ((this.getTaskListItemsForSharePointItemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getTaskListItemsForSharePointItemCompleted(this, new getTaskListItemsForSharePointItemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getProcessListItemsForUser", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getProcessListItemsForUser(string theUser) {
            object[] results = this.Invoke("getProcessListItemsForUser", new object[] {
                        theUser});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getProcessListItemsForUserAsync(string theUser) {
            this.getProcessListItemsForUserAsync(theUser, null);
        }
        
        /// <remarks/>
        public void getProcessListItemsForUserAsync(string theUser, object userState) {
            if ((this.getProcessListItemsForUserOperationCompleted == null)) {
                this.getProcessListItemsForUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetProcessListItemsForUserOperationCompleted);
            }
            this.InvokeAsync("getProcessListItemsForUser", new object[] {
                        theUser}, this.getProcessListItemsForUserOperationCompleted, userState);
        }
        
        private void OngetProcessListItemsForUserOperationCompleted(object arg) {
            if ((this.getProcessListItemsForUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getProcessListItemsForUserCompleted(this, new getProcessListItemsForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getProcessListItemsForUserForMobile", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getProcessListItemsForUserForMobile(string theUser) {
            object[] results = this.Invoke("getProcessListItemsForUserForMobile", new object[] {
                        theUser});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getProcessListItemsForUserForMobileAsync(string theUser) {
            this.getProcessListItemsForUserForMobileAsync(theUser, null);
        }
        
        /// <remarks/>
        public void getProcessListItemsForUserForMobileAsync(string theUser, object userState) {
            if ((this.getProcessListItemsForUserForMobileOperationCompleted == null)) {
                this.getProcessListItemsForUserForMobileOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetProcessListItemsForUserForMobileOperationCompleted);
            }
            this.InvokeAsync("getProcessListItemsForUserForMobile", new object[] {
                        theUser}, this.getProcessListItemsForUserForMobileOperationCompleted, userState);
        }
        
        private void OngetProcessListItemsForUserForMobileOperationCompleted(object arg) {
            if ((this.getProcessListItemsForUserForMobileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getProcessListItemsForUserForMobileCompleted(this, new getProcessListItemsForUserForMobileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/storeWebServiceDefinitions", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool storeWebServiceDefinitions(string pstrProcessName, string pstrServiceName, string pstrWSDL) {
            object[] results = this.Invoke("storeWebServiceDefinitions", new object[] {
                        pstrProcessName,
                        pstrServiceName,
                        pstrWSDL});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void storeWebServiceDefinitionsAsync(string pstrProcessName, string pstrServiceName, string pstrWSDL) {
            this.storeWebServiceDefinitionsAsync(pstrProcessName, pstrServiceName, pstrWSDL, null);
        }
        
        /// <remarks/>
        public void storeWebServiceDefinitionsAsync(string pstrProcessName, string pstrServiceName, string pstrWSDL, object userState) {
            if ((this.storeWebServiceDefinitionsOperationCompleted == null)) {
                this.storeWebServiceDefinitionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstoreWebServiceDefinitionsOperationCompleted);
            }
            this.InvokeAsync("storeWebServiceDefinitions", new object[] {
                        pstrProcessName,
                        pstrServiceName,
                        pstrWSDL}, this.storeWebServiceDefinitionsOperationCompleted, userState);
        }
        
        private void OnstoreWebServiceDefinitionsOperationCompleted(object arg) {
            if ((this.storeWebServiceDefinitionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.storeWebServiceDefinitionsCompleted(this, new storeWebServiceDefinitionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/publishComposerFormAndWorkflow", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int publishComposerFormAndWorkflow(string siteGuid, string webGuid, string formName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] xsnFile, string theWorkflowGraphicPackage, System.Xml.XmlNode processNode, string solutionXml, bool asyncPreProcess) {
            object[] results = this.Invoke("publishComposerFormAndWorkflow", new object[] {
                        siteGuid,
                        webGuid,
                        formName,
                        xsnFile,
                        theWorkflowGraphicPackage,
                        processNode,
                        solutionXml,
                        asyncPreProcess});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void publishComposerFormAndWorkflowAsync(string siteGuid, string webGuid, string formName, byte[] xsnFile, string theWorkflowGraphicPackage, System.Xml.XmlNode processNode, string solutionXml, bool asyncPreProcess) {
            this.publishComposerFormAndWorkflowAsync(siteGuid, webGuid, formName, xsnFile, theWorkflowGraphicPackage, processNode, solutionXml, asyncPreProcess, null);
        }
        
        /// <remarks/>
        public void publishComposerFormAndWorkflowAsync(string siteGuid, string webGuid, string formName, byte[] xsnFile, string theWorkflowGraphicPackage, System.Xml.XmlNode processNode, string solutionXml, bool asyncPreProcess, object userState) {
            if ((this.publishComposerFormAndWorkflowOperationCompleted == null)) {
                this.publishComposerFormAndWorkflowOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpublishComposerFormAndWorkflowOperationCompleted);
            }
            this.InvokeAsync("publishComposerFormAndWorkflow", new object[] {
                        siteGuid,
                        webGuid,
                        formName,
                        xsnFile,
                        theWorkflowGraphicPackage,
                        processNode,
                        solutionXml,
                        asyncPreProcess}, this.publishComposerFormAndWorkflowOperationCompleted, userState);
        }
        
        private void OnpublishComposerFormAndWorkflowOperationCompleted(object arg) {
            if ((this.publishComposerFormAndWorkflowCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.publishComposerFormAndWorkflowCompleted(this, new publishComposerFormAndWorkflowCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getFieldPacks", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getFieldPacks() {
            object[] results = this.Invoke("getFieldPacks", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getFieldPacksAsync() {
            this.getFieldPacksAsync(null);
        }
        
        /// <remarks/>
        public void getFieldPacksAsync(object userState) {
            if ((this.getFieldPacksOperationCompleted == null)) {
                this.getFieldPacksOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetFieldPacksOperationCompleted);
            }
            this.InvokeAsync("getFieldPacks", new object[0], this.getFieldPacksOperationCompleted, userState);
        }
        
        private void OngetFieldPacksOperationCompleted(object arg) {
            if ((this.getFieldPacksCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getFieldPacksCompleted(this, new getFieldPacksCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/publishFieldPack", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string publishFieldPack(string id, string name, int majorVersion, int minorVersion, string description, string content, string dataConnections, bool newMajorVersion, int scope, string comment) {
            object[] results = this.Invoke("publishFieldPack", new object[] {
                        id,
                        name,
                        majorVersion,
                        minorVersion,
                        description,
                        content,
                        dataConnections,
                        newMajorVersion,
                        scope,
                        comment});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void publishFieldPackAsync(string id, string name, int majorVersion, int minorVersion, string description, string content, string dataConnections, bool newMajorVersion, int scope, string comment) {
            this.publishFieldPackAsync(id, name, majorVersion, minorVersion, description, content, dataConnections, newMajorVersion, scope, comment, null);
        }
        
        /// <remarks/>
        public void publishFieldPackAsync(string id, string name, int majorVersion, int minorVersion, string description, string content, string dataConnections, bool newMajorVersion, int scope, string comment, object userState) {
            if ((this.publishFieldPackOperationCompleted == null)) {
                this.publishFieldPackOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpublishFieldPackOperationCompleted);
            }
            this.InvokeAsync("publishFieldPack", new object[] {
                        id,
                        name,
                        majorVersion,
                        minorVersion,
                        description,
                        content,
                        dataConnections,
                        newMajorVersion,
                        scope,
                        comment}, this.publishFieldPackOperationCompleted, userState);
        }
        
        private void OnpublishFieldPackOperationCompleted(object arg) {
            if ((this.publishFieldPackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.publishFieldPackCompleted(this, new publishFieldPackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getFieldPack", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string getFieldPack(string id, int majorVersion) {
            object[] results = this.Invoke("getFieldPack", new object[] {
                        id,
                        majorVersion});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getFieldPackAsync(string id, int majorVersion) {
            this.getFieldPackAsync(id, majorVersion, null);
        }
        
        /// <remarks/>
        public void getFieldPackAsync(string id, int majorVersion, object userState) {
            if ((this.getFieldPackOperationCompleted == null)) {
                this.getFieldPackOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetFieldPackOperationCompleted);
            }
            this.InvokeAsync("getFieldPack", new object[] {
                        id,
                        majorVersion}, this.getFieldPackOperationCompleted, userState);
        }
        
        private void OngetFieldPackOperationCompleted(object arg) {
            if ((this.getFieldPackCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getFieldPackCompleted(this, new getFieldPackCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getFieldPackHistory", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getFieldPackHistory(string id, int majorVersion) {
            object[] results = this.Invoke("getFieldPackHistory", new object[] {
                        id,
                        majorVersion});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getFieldPackHistoryAsync(string id, int majorVersion) {
            this.getFieldPackHistoryAsync(id, majorVersion, null);
        }
        
        /// <remarks/>
        public void getFieldPackHistoryAsync(string id, int majorVersion, object userState) {
            if ((this.getFieldPackHistoryOperationCompleted == null)) {
                this.getFieldPackHistoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetFieldPackHistoryOperationCompleted);
            }
            this.InvokeAsync("getFieldPackHistory", new object[] {
                        id,
                        majorVersion}, this.getFieldPackHistoryOperationCompleted, userState);
        }
        
        private void OngetFieldPackHistoryOperationCompleted(object arg) {
            if ((this.getFieldPackHistoryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getFieldPackHistoryCompleted(this, new getFieldPackHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/addFieldPackReferences", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("publishFormResult")]
        public int addFieldPackReferences(string siteGUID, string formName, int version, string[] fieldPackReferenceIds) {
            object[] results = this.Invoke("addFieldPackReferences", new object[] {
                        siteGUID,
                        formName,
                        version,
                        fieldPackReferenceIds});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void addFieldPackReferencesAsync(string siteGUID, string formName, int version, string[] fieldPackReferenceIds) {
            this.addFieldPackReferencesAsync(siteGUID, formName, version, fieldPackReferenceIds, null);
        }
        
        /// <remarks/>
        public void addFieldPackReferencesAsync(string siteGUID, string formName, int version, string[] fieldPackReferenceIds, object userState) {
            if ((this.addFieldPackReferencesOperationCompleted == null)) {
                this.addFieldPackReferencesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddFieldPackReferencesOperationCompleted);
            }
            this.InvokeAsync("addFieldPackReferences", new object[] {
                        siteGUID,
                        formName,
                        version,
                        fieldPackReferenceIds}, this.addFieldPackReferencesOperationCompleted, userState);
        }
        
        private void OnaddFieldPackReferencesOperationCompleted(object arg) {
            if ((this.addFieldPackReferencesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addFieldPackReferencesCompleted(this, new addFieldPackReferencesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getFieldPackReferences", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getFieldPackReferences(string fieldPackReferenceId) {
            object[] results = this.Invoke("getFieldPackReferences", new object[] {
                        fieldPackReferenceId});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getFieldPackReferencesAsync(string fieldPackReferenceId) {
            this.getFieldPackReferencesAsync(fieldPackReferenceId, null);
        }
        
        /// <remarks/>
        public void getFieldPackReferencesAsync(string fieldPackReferenceId, object userState) {
            if ((this.getFieldPackReferencesOperationCompleted == null)) {
                this.getFieldPackReferencesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetFieldPackReferencesOperationCompleted);
            }
            this.InvokeAsync("getFieldPackReferences", new object[] {
                        fieldPackReferenceId}, this.getFieldPackReferencesOperationCompleted, userState);
        }
        
        private void OngetFieldPackReferencesOperationCompleted(object arg) {
            if ((this.getFieldPackReferencesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getFieldPackReferencesCompleted(this, new getFieldPackReferencesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getDataConnections", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getDataConnections() {
            object[] results = this.Invoke("getDataConnections", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getDataConnectionsAsync() {
            this.getDataConnectionsAsync(null);
        }
        
        /// <remarks/>
        public void getDataConnectionsAsync(object userState) {
            if ((this.getDataConnectionsOperationCompleted == null)) {
                this.getDataConnectionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDataConnectionsOperationCompleted);
            }
            this.InvokeAsync("getDataConnections", new object[0], this.getDataConnectionsOperationCompleted, userState);
        }
        
        private void OngetDataConnectionsOperationCompleted(object arg) {
            if ((this.getDataConnectionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getDataConnectionsCompleted(this, new getDataConnectionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/storeDataConnection", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public long storeDataConnection(long id, string name, string description, int scope, string content) {
            object[] results = this.Invoke("storeDataConnection", new object[] {
                        id,
                        name,
                        description,
                        scope,
                        content});
            return ((long)(results[0]));
        }
        
        /// <remarks/>
        public void storeDataConnectionAsync(long id, string name, string description, int scope, string content) {
            this.storeDataConnectionAsync(id, name, description, scope, content, null);
        }
        
        /// <remarks/>
        public void storeDataConnectionAsync(long id, string name, string description, int scope, string content, object userState) {
            if ((this.storeDataConnectionOperationCompleted == null)) {
                this.storeDataConnectionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstoreDataConnectionOperationCompleted);
            }
            this.InvokeAsync("storeDataConnection", new object[] {
                        id,
                        name,
                        description,
                        scope,
                        content}, this.storeDataConnectionOperationCompleted, userState);
        }
        
        private void OnstoreDataConnectionOperationCompleted(object arg) {
            if ((this.storeDataConnectionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.storeDataConnectionCompleted(this, new storeDataConnectionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/addDataConnectionReferences", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int addDataConnectionReferences(string siteGUID, string formName, int version, string[] dataConnectionIds) {
            object[] results = this.Invoke("addDataConnectionReferences", new object[] {
                        siteGUID,
                        formName,
                        version,
                        dataConnectionIds});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void addDataConnectionReferencesAsync(string siteGUID, string formName, int version, string[] dataConnectionIds) {
            this.addDataConnectionReferencesAsync(siteGUID, formName, version, dataConnectionIds, null);
        }
        
        /// <remarks/>
        public void addDataConnectionReferencesAsync(string siteGUID, string formName, int version, string[] dataConnectionIds, object userState) {
            if ((this.addDataConnectionReferencesOperationCompleted == null)) {
                this.addDataConnectionReferencesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddDataConnectionReferencesOperationCompleted);
            }
            this.InvokeAsync("addDataConnectionReferences", new object[] {
                        siteGUID,
                        formName,
                        version,
                        dataConnectionIds}, this.addDataConnectionReferencesOperationCompleted, userState);
        }
        
        private void OnaddDataConnectionReferencesOperationCompleted(object arg) {
            if ((this.addDataConnectionReferencesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addDataConnectionReferencesCompleted(this, new addDataConnectionReferencesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getDataConnectionReferences", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getDataConnectionReferences(long dcId) {
            object[] results = this.Invoke("getDataConnectionReferences", new object[] {
                        dcId});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void getDataConnectionReferencesAsync(long dcId) {
            this.getDataConnectionReferencesAsync(dcId, null);
        }
        
        /// <remarks/>
        public void getDataConnectionReferencesAsync(long dcId, object userState) {
            if ((this.getDataConnectionReferencesOperationCompleted == null)) {
                this.getDataConnectionReferencesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDataConnectionReferencesOperationCompleted);
            }
            this.InvokeAsync("getDataConnectionReferences", new object[] {
                        dcId}, this.getDataConnectionReferencesOperationCompleted, userState);
        }
        
        private void OngetDataConnectionReferencesOperationCompleted(object arg) {
            if ((this.getDataConnectionReferencesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getDataConnectionReferencesCompleted(this, new getDataConnectionReferencesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/GetCamlQuery", RequestNamespace="http:/homeserver/WFServices/", ResponseNamespace="http:/homeserver/WFServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCamlQuery(string theSourceSite, string theSourceList, string theQuery) {
            object[] results = this.Invoke("GetCamlQuery", new object[] {
                        theSourceSite,
                        theSourceList,
                        theQuery});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetCamlQueryAsync(string theSourceSite, string theSourceList, string theQuery) {
            this.GetCamlQueryAsync(theSourceSite, theSourceList, theQuery, null);
        }
        
        /// <remarks/>
        public void GetCamlQueryAsync(string theSourceSite, string theSourceList, string theQuery, object userState) {
            if ((this.GetCamlQueryOperationCompleted == null)) {
                this.GetCamlQueryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCamlQueryOperationCompleted);
            }
            this.InvokeAsync("GetCamlQuery", new object[] {
                        theSourceSite,
                        theSourceList,
                        theQuery}, this.GetCamlQueryOperationCompleted, userState);
        }
        
        private void OnGetCamlQueryOperationCompleted(object arg) {
            if ((this.GetCamlQueryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCamlQueryCompleted(this, new GetCamlQueryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
        
        protected override System.Net.WebRequest GetWebRequest(System.Uri uri) {
            System.Net.HttpWebRequest request = ((System.Net.HttpWebRequest)(base.GetWebRequest(uri)));
            if (this.PreAuthenticate) {
                if (this.Credentials == null) {
                    throw new System.ApplicationException("No credentials");
                }
                System.Net.NetworkCredential credential = this.Credentials.GetCredential(uri, "Basic");
                if (credential != null) {
                    string Value = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes((credential.UserName + (":" + credential.Password))));
                    request.Headers.Add("Authorization", Value);
                }
                else {
                    throw new System.ApplicationException("No network credentials");
                }
            }
            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Session["ComposerCentralToken"] != null)
            {
                request.Headers.Add("CentralToken", System.Web.HttpContext.Current.Session["ComposerCentralToken"].ToString());
                request.Headers.Add("SiteUrl", System.Web.HttpContext.Current.Session["ComposerSPHostURL"].ToString());
            }
            return request;
        }
    }
}
