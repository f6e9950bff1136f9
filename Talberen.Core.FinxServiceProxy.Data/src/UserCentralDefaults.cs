namespace Talberen.Core.FinxServiceProxy.Data
{
    /// <summary>
    /// Used for folder creation and file upload while perform document upload
    /// </summary>
    public class UserCentralDefaults
    {
        private string dataFilesParentPath = string.Empty;
        private string dataFilesPath = string.Empty;
        private string dataTemplatesParentPath = string.Empty;
        private string dataTemplatesPath = string.Empty;
        private string queryFilesParentPath = string.Empty;
        private string queryFilesPath = string.Empty;
        private string queryTemplatesParentPath = string.Empty;
        private string queryTemplatesPath = string.Empty;
        private string shuttleFilesParentPath = string.Empty;
        private string shuttleFilesPath = string.Empty;
        private string supportingDocsParentPath = string.Empty;
        private string querySupportingDocsParentPath = string.Empty;
        private string supportingDocsPath = string.Empty;
        private string querySupportingDocsPath = string.Empty;
        private string workflowPkgPath = string.Empty;
        private string proficiencyLevel = string.Empty;
        private string referenceDataFilesPath = string.Empty;

        /// <summary>
        /// Gets the ReferenceRoot path
        /// </summary>
        public string ReferenceDataFilesPath
        {
            get
            {
                return referenceDataFilesPath;
            }

            set
            {
                referenceDataFilesPath = value;
            }
        }

        /// <summary>
        /// Gets the DataFilesParentPath for the user based on SNO folder permissions
        /// </summary>
        public string DataFilesParentPath
        {
            get
            {
                return dataFilesParentPath;
            }

            set
            {
                dataFilesParentPath = value;
            }
        }

        /// <summary>
        /// Gets the DataFilesPath for the user from preferences
        /// </summary>
        public string DataFilesPath
        {
            get
            {
                return dataFilesPath;
            }

            set
            {
                dataFilesPath = value;
            }
        }

        /// <summary>
        /// Gets the DataTemplatesParentPath for the user based on SNO folder permissions
        /// </summary>
        public string DataTemplatesParentPath
        {
            get
            {
                return dataTemplatesParentPath;
            }

            set
            {
                dataTemplatesParentPath = value;
            }
        }

        /// <summary>
        /// Gets the DataTemplatesPath for the user from preferences
        /// </summary>
        public string DataTemplatesPath
        {
            get
            {
                return dataTemplatesPath;
            }

            set
            {
                dataTemplatesPath = value;
            }
        }

        /// <summary>
        /// Gets the QueryFilesParentPath for the user based on SNO folder permissions
        /// </summary>
        public string QueryFilesParentPath
        {
            get
            {
                return queryFilesParentPath;
            }

            set
            {
                queryFilesParentPath = value;
            }
        }

        /// <summary>
        /// Gets the QueryFilesPath for the user from preferences
        /// </summary>
        public string QueryFilesPath
        {
            get
            {
                return queryFilesPath;
            }

            set
            {
                queryFilesPath = value;
            }
        }

        /// <summary>
        /// Gets the QueryTemplatesParentPath for the user based on SNO folder permissions
        /// </summary>
        public string QueryTemplatesParentPath
        {
            get
            {
                return queryTemplatesParentPath;
            }

            set
            {
                queryTemplatesParentPath = value;
            }
        }

        /// <summary>
        /// Gets the QueryTemplatesPath for the user from preferences
        /// </summary>
        public string QueryTemplatesPath
        {
            get
            {
                return queryTemplatesPath;
            }

            set
            {
                queryTemplatesPath = value;
            }
        }

        /// <summary>
        /// Gets the ShuttleFilesParentPath for the user based on SNO folder permissions
        /// </summary>
        public string ShuttleFilesParentPath
        {
            get
            {
                return shuttleFilesParentPath;
            }

            set
            {
                shuttleFilesParentPath = value;
            }
        }

        /// <summary>
        /// Gets the ShuttleFilesPath for the user from preferences
        /// </summary>
        public string ShuttleFilesPath
        {
            get
            {
                return shuttleFilesPath;
            }

            set
            {
                shuttleFilesPath = value;
            }
        }

        /// <summary>
        /// Gets the SupportingDocsParentPath for Transaction
        /// </summary>
        public string SupportingDocsParentPath
        {
            get
            {
                return supportingDocsParentPath;
            }

            set
            {
                supportingDocsParentPath = value;
            }
        }

        /// <summary>
        /// Gets the SupportingDocsParentPath for the Query Document
        /// </summary>
        public string QuerySupportingDocsParentPath
        {
            get
            {
                return querySupportingDocsParentPath;
            }

            set
            {
                querySupportingDocsParentPath = value;
            }
        }

        /// <summary>
        /// Gets the SupportingDocsPath for the user from preferences
        /// </summary>
        public string SupportingDocsPath
        {
            get
            {
                return supportingDocsPath;
            }

            set
            {
                supportingDocsPath = value;
            }
        }

        /// <summary>
        /// Gets the  querySupportingDocsPath for the Query Document
        /// </summary>
        public string QuerySupportingDocsPath
        {
            get
            {
                return querySupportingDocsPath;
            }

            set
            {
                querySupportingDocsPath = value;
            }
        }
        /// <summary>
        /// Gets the WorkflowPkgPath for the user from preferences
        /// </summary>
        public string WorkflowPkgPath
        {
            get
            {
                return workflowPkgPath;
            }

            set
            {
                workflowPkgPath = value;
            }
        }

        /// <summary>
        /// Gets the ProficiencyLevel for the user from preferences
        /// </summary>
        public string ProficiencyLevel
        {
            get
            {
                return proficiencyLevel;
            }

            set
            {
                proficiencyLevel = value;
            }
        }
    }
}
