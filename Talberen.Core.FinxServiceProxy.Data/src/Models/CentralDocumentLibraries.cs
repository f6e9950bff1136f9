/*
 * Describes one document library as an ICentralDocumentLibrary: id, server-relative URL, name,
 * type values, workflow type, versioning and its content types, each a plain field-backed
 * property. Id, ServerRelativeUrl and Name default to empty strings. Type, WorkflowType,
 * Versioning and ContentTypes start null, and LibraryType starts at 0.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
	public class CentralDocumentLibraries:ICentralDocumentLibrary
	{
        private string _id = string.Empty;
        private string _serverRelativeUrl = string.Empty;
        /// <summary>
        /// This field backs the Name property; there is no separate Title property.
        /// </summary>
        private string _title = string.Empty;
		private IList<ICentralContentType> _contentTypes;
		private int _libraryType;
		private string _type;
        private string _workflowType;
        private string _versioning;
		public IList<ICentralContentType> ContentTypes
		{
			get{return _contentTypes;}
			set{_contentTypes = value;}
		}
		public string Id
		{
			get{return _id;}
			set{_id = value;}
		}
		public string ServerRelativeUrl
		{
			get{return _serverRelativeUrl;}
			set{_serverRelativeUrl = value;}
		}
		public string Name
		{
			get{return _title;}
			set{_title = value;}
		}
		public string Type
		{
			get{return _type;}
			set{_type = value;}
		}
        public int LibraryType
        {
            get { return _libraryType; }
            set { _libraryType = value; }
        }
        public string WorkflowType
        {
            get { return _workflowType; }
            set { _workflowType = value; }
        }
        public string Versioning
        {
            get { return _versioning; }
            set { _versioning = value; }
        }
    }
}
