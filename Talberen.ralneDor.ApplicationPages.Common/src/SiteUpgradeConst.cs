using System;

namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct SiteUpgradeConst
	{
        public const string SiteVersion = "10.6";

		public const string DataFileDoc_Stp_CreatedVer = "DataFileDoc_Stp_CreatedVer";

		//DataFile upgrade constants
		public const string DataFileFeatureID_20 = "8C6535D6-2934-4185-87DA-72C9AE4C8221";
		public const string DataFileFeatureID_21 = "0821EAA3-5270-4B1B-BC68-EB172C26E47E";
		/// <summary>
		/// GuidShuttleFile holds the same GUID as DataFileFeatureID_20, but wrapped in braces. Code
		/// that compares the two must allow for that format difference.
		/// </summary>
		public const string GuidShuttleFile = "{8C6535D6-2934-4185-87DA-72C9AE4C8221}";
		public const string GuidContentTypes = "{5FC923C0-E84A-4909-84C6-F64942BABD26}";
		public const string GuidDataReviewWrkflow = "{e257be7f-2746-45dc-8505-b8a5e8927c19}";
		public const string GuidShuttleReviewWrkflow = "{D4EDF4DC-9B14-4212-85B1-B97D822D1548}";
		public const string GuidSolutionID = "90CA8D1B-E05E-48B1-AA85-F333F2FB9F05";
		/// <summary>
		/// These three content type IDs share the same leading characters. In SharePoint a child
		/// content type ID extends its parent's ID, so they derive from one parent.
		/// </summary>
		public const string MetaInfoQueryFileDocContentTypeID = "0x0101005925722AF397436E80A261E55958AAEE00B34D860C8D664A2E85F426D8A70FC17500B3BFE4D978FC49EA87BBC7FA1011AFCC";
		public const string CompletedDataDocContentTypeId = "0x0101005925722AF397436E80A261E55958AAEE0064781A226C304BA6A959B4934AF38533";
		public const string DataTemplateDocContentTypeId = "0x0101005925722AF397436E80A261E55958AAEE00A9F5F78C250B414F817495974817ABB9";
		public const string GuidTalberenFolderContentType = "0x012000974B36EC7E4E409CA6E4BBA698D252B4";

		//Query feature
		public const string GuidChartFeature = "{90a5b22d-517c-490d-a9d1-681d45bca680}";
		public const string CompletedDataFileFeatureID = "57d900b8-aa68-447c-900b-68098211e321";
		public const string DataTemplateFeatureID = "c5e2ff3f-b7fe-4483-b65c-2806db8e3031";


		public const string AssemblyVersion = "Version=10.6.0.0";
		public const string AppPagesAssemblyDetails = "Talberen.ralneDor.ApplicationPages, Version=10.6.0.0, Culture=neutral, PublicKeyToken=9ebc6ede14ff7b28";
       
	}
}
