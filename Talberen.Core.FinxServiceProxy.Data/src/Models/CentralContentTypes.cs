/*
 * Carries one content type's id, name and workflow association names; Id and Name default to empty
 * strings, while WorkflowAssociations stays null until assigned.
 */
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
	public class CentralContentTypes : ICentralContentType
    {
        private string _id = string.Empty;
		public string Id
		{
			get{return _id;}
			set{_id = value;}
		}
        private string name = string.Empty;
        public string Name
		{
			get{return name;}
			set{name = value;}
		}

		public IList<string> WorkflowAssociations { get; set; }
	}
}
