/*
 * Holds the GUID text of the SharePoint features behind the document libraries, roles, navigation,
 * master page, review workflows, ROI chart, timer jobs and site setup. Each is a const string in a
 * struct with no other members. Values appear in upper, lower and mixed case. Guid.Parse treats
 * them alike, but an ordinal string comparison does not, so compare them as Guid values.
 */
using System;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    public struct FeatureGUIDs
    {
        public const string CreateDocLibs = "53336787-7601-43F8-8CDF-FCA409F2A3CC";
        public const string CreateRoles = "DBAC6EC2-4942-4407-B705-6927D37042B3";
        public const string DataDictionaryDocLib = "08918D84-F22F-4705-9FAC-02EA678D6E72";
        /// <summary>
        /// Mixed case within one value, as here, still parses to the same Guid as its all-upper
        /// form.
        /// </summary>
        public const string DataFileDocLib = "0821EAA3-5270-4b1b-BC68-EB172C26E47E";
        public const string DataTemplateDocLib = "c5e2ff3f-b7fe-4483-b65c-2806db8e3031";
        public const string CompletedDataFileDocLib = "57d900b8-aa68-447c-900b-68098211e321";
        public const string LeftNavigation = "D5522D3F-5AEF-4F8A-AC25-900D5680CFCF";
        public const string MasterPage = "9FC0B08D-8954-44E2-8FF3-BDE95A69C979";
        public const string MultiplralneDorFileDocLib = "D4C9AD22-DEB1-46c1-ADCB-5EDCA5E78E9F";
        public const string MultipleQueryFileDocLib = "01371827-69c1-42b7-8da9-0eb367176d49";
        public const string PreRequisites = "7615BD57-75AD-475F-88CA-9B5038489FA6";
        public const string QueryFileDocLib = "83519D74-45AF-42cb-BADA-8CF0A910ACD6";
        public const string QueryInputFileDocLib = "BD80D626-89C7-495d-8637-9D7ED02DFBDC";
        public const string QueryTemplateDocLib = "C3270D49-C35E-4bee-A09A-C7C47C2717B9";
        public const string QueryDataFileDocLib = "df846a4f-ca20-4ae9-b66b-56658af61175";
        public const string ShuttleFileDocLib = "8C6535D6-2934-4185-87DA-72C9AE4C8221";
        public const string Site = "1B197049-B703-47AE-9C55-6CD96601D149";
        public const string Types = "5FC923C0-E84A-4909-84C6-F64942BABD26";
        public const string FolderType = "95469e79-42f1-4984-b3a2-05affe46b54c";
        public const string Web = "3F9F71F7-C0BD-4387-A27A-535F5068CB47";
        public const string ReviewWorkflow = "D4EDF4DC-9B14-4212-85B1-B97D822D1548";
        public const string DataReviewWorkflow = "e257be7f-2746-45dc-8505-b8a5e8927c19";
        public const string QueryReviewWorkflow = "90802577-1E57-4764-BB1C-A1E094DD8F28";
        /// <summary>
        /// ROI Chart feature GUID
        /// </summary>
        public const string ROIChart = "90A5B22D-517C-490d-A9D1-681D45BCA680";

        public const string TimerJobs = "226FC810-9086-4fae-B5EC-884C4C2BDAE0";

        /// <summary>
        /// Workflow File Document Library Feature Guid.
        /// </summary>
        public const string WorkflowFileDocLib = "4eac4502-a9da-43ed-92c7-fd6966c4db45";

        /// <summary>
        /// Each constant must stay in the 36-character hyphenated GUID form so that Guid parsing
        /// succeeds.
        /// </summary>
        public const string ActivateWebAppFeature = "de2ffb8d-b8da-4af9-8fc0-3b5f2b2346ad";
    }
}
