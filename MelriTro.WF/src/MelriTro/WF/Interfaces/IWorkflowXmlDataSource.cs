/*
 * Produces workflow data as XML strings under a prefix and namespace URI chosen by the caller, and
 * defines the enum used to filter by process status.
 */
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra.Models;
using System;
using System.Threading.Tasks;

namespace MelriTro.WF.Interfaces
{
	/// <summary>
	/// Status filter backed by a short: Undefined is 0, the states run from 1 to 6, and All sits at
	/// short.MaxValue, 32767.
	/// </summary>
	public enum WorkflowXmlDataSourceReturnType : short
	{
		Undefined = 0,
		Draft = 1,
		Running = 2,
		Completed = 3,
		Cancelled = 4,
		Approved = 5,
		Rejected = 6,
		All = short.MaxValue
	}

	public interface IWorkflowXmlDataSource
	{
		string GetXml(WFContext theContext, Int64 theProcessId, string thePrefix, string theNamespaceUri, SVDateTime svDT);
		Task<string> GetXml(Guid dataItemId, WFContext theContext, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType theType, UserModel currentUser);
		/// <summary>
		/// The overloads take zero, one or two reference id strings. Each accepts an array of
		/// status types, so several states can be asked for in one call.
		/// </summary>
		string GetProcessDataXml(WFContext theContext, string theReferenceId, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType[] theTypes, SVDateTime svDT);
		string GetProcessDataXml(WFContext theContext, string theReferenceId, string theReferenceId2, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType[] theTypes, SVDateTime svDT);
		string GetProcessDataXml(WFContext theContext, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType[] theTypes, SVDateTime svDT);
		Task<string> GetProcessStateXml(WFContext theContext, WFProcDefModel theProcessDef, WFProcessModel theProcess, string thePrefix, string theNamespaceUri);
	}
}
