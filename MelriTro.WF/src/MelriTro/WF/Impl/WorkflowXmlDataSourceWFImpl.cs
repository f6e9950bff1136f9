/*
 * Turns the workflow processes that belong to one data item into an XML document and returns it as
 * a string. The document covers the processes, their definitions, swim lanes, participants and
 * assignments. The async GetXml entry loads each process and its definition, may add child
 * processes, and passes the list to GetProcessListNode. That method builds one Process element per
 * process through GetProcessNode and its helpers. Every element and attribute comes from
 * CreateNode or CreateAttribute, so one prefix and namespace URI apply throughout. Performer names
 * get ordinals from a table held on the instance, so the count carries on across calls on the same
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra.Models;
using AutoMapper;
using MelriTro.WF.Interfaces;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra;
using MelriTro.WF;
namespace MelriTro.WF.Impl
{
    /// <summary>
    /// Implements IWorkflowXmlDataSource. Only the Guid-based GetXml and GetProcessStateXml build
    /// content; the other GetXml overload and every GetProcessDataXml overload return an empty
    /// string.
    /// </summary>
    public class WorkflowXmlDataSourceWFImpl : IWorkflowXmlDataSource
    {
        private readonly IAssignmentService _assignmentService;
        private readonly ILogger<WorkflowXmlDataSourceWFImpl> _logger;
        private readonly IProcessQueryService _processQueryService;
        private readonly ILoggerFactory _loggerFactory;
        private ConfigurationFactoryDefaultImpl _configurationFactoryDefaultImpl;
        private readonly IProcDefService _procDefService;

        private FinxContext finxContext { get; set; }
        private IUserService userService { get; set; }


        /// <summary>
        /// Maps a performer definition name to the ordinal written on its SwimLane element. It
        /// lives on the instance, so a name seen in an earlier call keeps its number, and equal
        /// names from different process definitions share one ordinal.
        /// </summary>
        private Hashtable performerDefToOrdinal = new Hashtable();
        /// <summary>
        /// Next ordinal to hand out. It starts at 0 and rises by one for each new performer name,
        /// so the names "Review", "Approve", "Review" get 0, 1, 0.
        /// </summary>
        private int lastOrdinal = 0;


        /// <summary>
        /// Loads each process and its children. It is a public field, set from the constructor
        /// argument, and can be reassigned from outside.
        /// </summary>
        public Workflow.IProcessService processService = null;

        /// <summary>
        /// Only stores the injected services and loads nothing. GetProcessStateXml reads
        /// finxContext.LoggedInUserId.Value, so the context needs a logged-in user id before that
        /// path runs.
        /// </summary>
        public WorkflowXmlDataSourceWFImpl(IUserService userservice, SharedInfra.FinxContext finxContext, IProcessService processService, IProcessQueryService processQueryService, IAssignmentService assignmentService, ILogger<WorkflowXmlDataSourceWFImpl> logger, ILoggerFactory loggerFactory, MelriTro.Workflow.Shared.ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, IProcDefService procDefService)
        {
           
            userService = userservice;
            this.finxContext = finxContext;
            this.processService = processService;
            _processQueryService = processQueryService;
            _assignmentService = assignmentService;
            _logger = logger;
            _loggerFactory = loggerFactory;
            _configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            _procDefService = procDefService;
          
        }
        /// <summary>
        /// Returns an empty string for any input; this overload builds no XML.
        /// </summary>
        public string GetXml(WFContext theContext, long theProcessId, string thePrefix, string theNamespaceUri, SVDateTime svDT)
        {
            return String.Empty;
        }
        /// <summary>
        /// Builds the ProcessList XML for every process whose DataFileId equals dataItemId; an
        /// empty Guid skips all work and returns an empty string. With theType All, each process is
        /// followed by its child processes. Any other value keeps only top-level processes in the
        /// matching state. A non-null currentUser is written once as a CurrentUser element.
        /// </summary>
        public async Task<string> GetXml(Guid dataItemId, WFContext theContext, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType theType, UserModel currentUser)
        {
            _logger.LogDebug("Entering");


            string theReturn = string.Empty;

            if (dataItemId != Guid.Empty)
            {
                // A fresh document is made on each call. The ProcessList element becomes its root
                // only when at least one process was found for the data item.
                XmlDocument theXmlDocument = new XmlDocument();

                var processes = new List<WFProcessModel>();
                // Fetches the process list with a zero-hour threshold, then keeps only the IDs
                // whose DataFileId matches dataItemId. A data item with no processes leaves the
                // document without a root element.
                var ProcIDList = _processQueryService.GetAllProcesses(this.finxContext, 0, MelriTro.SharedInfra.Enums.ThresholdUnits.hours).Result.Where(p => p.DataFileId == dataItemId).Select(p => p.ID).ToList();
                // This one SVDateTime is the fallback for every process and child process that
                // lacks its own. Through GetProcessNode it also reaches their assignments.
                SVDateTime svDt = new SVDateTime(_loggerFactory);
                // Caches process definitions for this call, so processes sharing a DefId load
                // their definition once. A definition the service returns as null is not cached
                // and is requested again.
                var ProcDef = new List<WFProcDefModel>();


                foreach (var ProcID in ProcIDList)
                {
                    // Processes are loaded one at a time, in the order of ProcIDList.
                    var model = await processService.GetProcess(ProcID);

                    // A definition already on the loaded process is kept; otherwise the cache is
                    // checked first and the service second. For example, three processes with
                    // DefId 5 and no attached definition cause one GetProcDef call.
                    if(model.WFProcDefModel == null)
                    {
                        
                        model.WFProcDefModel = ProcDef.FirstOrDefault(p => p.ID == model.DefId);
                        if (model.WFProcDefModel == null)
                        {
                            model.WFProcDefModel = await (_procDefService.GetProcDef(model.DefId));
                            if (model.WFProcDefModel != null)
                            {
                                ProcDef.Add(model.WFProcDefModel);
                            }
                        }

                    }
                    // Processes without their own SVDateTime share a single instance created for
                    // this call. GetStringAndTicks needs one to localize dates; without it every
                    // set date shows as the current UTC time.
                    if (model.svDt == null)
                    {
                        model.svDt = svDt;
                    }
                    processes.Add(model);
                }



                // When no process was found, tree building is skipped and the document stays
                // empty.
                if (processes != null && processes.Count > 0)
                {

                    var ProcessList = new ArrayList();
                    // With All, the list holds each top-level process followed directly by its
                    // children. Parents P1 and P2, with child C1 under P1, give P1, C1, P2.
                    if (theType == WorkflowXmlDataSourceReturnType.All)
                    {
                        ProcessList = new ArrayList();
                        for (int i = 0; i < processes.Count; i++)
                        {
                            var prc = processes[i];
                            ProcessList.Add(prc);

                            // Children are fetched per parent through the process service. They
                            // are not searched for further children here.
                            var childProc = await processService.GetChildProcess(processes[i].ID);

                            if (childProc != null && childProc.Count > 0)
                            {
                                foreach(var cprc in childProc)
                                {
                                    // Uses the same fallback as for top-level processes, so child
                                    // dates are localized too.
                                    if (cprc.svDt == null)
                                    {
                                        cprc.svDt = svDt;
                                    }
                                    if (cprc.WFProcDefModel == null)
                                    {
                                        // Child definitions go straight to the service without a
                                        // cache lookup, but each one found is still added to the
                                        // cache.
                                        cprc.WFProcDefModel=await (_procDefService.GetProcDef(cprc.DefId));
                                        if (cprc.WFProcDefModel != null)
                                        {
                                            ProcDef.Add(cprc.WFProcDefModel);
                                        }
                                    }
                                    // Children are added in the order GetChildProcess returns
                                    // them.
                                    ProcessList.Add(cprc);
                                }
                               
                            }
                        }

                    }
                    else 
                    { 
                        for (int i = 0; i < processes.Count; i++)
                        {
                            var prc = processes[i];
                            // The return type is cast straight to the process-state enum, so every
                            // value other than All must share its numeric value with a
                            // WFProcessState member. Child processes are never included on
                            // this path.
                            if (prc.Status == (WFProcessState)theType)
                                ProcessList.Add(prc);
                        }

                    }


                    // The document is passed down because nodes must be created by the same
                    // document they are later appended to.
                    XmlNode theProcessListNode = await GetProcessListNode(ProcessList, theContext, theXmlDocument, thePrefix, "ProcessList", theNamespaceUri, currentUser);
                    theXmlDocument.AppendChild(theProcessListNode);
                    ProcessList = null;
                    theProcessListNode = null;
                }
                _logger.LogDebug(theReturn);
                // Serializes the whole document through SVUtility.GetString, the shared helper,
                // not this class's GetString.
                theReturn = SVUtility.GetString(theXmlDocument);
                _logger.LogDebug(theReturn);
                theXmlDocument = null;
                processes = null; ProcIDList = null; svDt = null; ProcDef = null;

            }
            _logger.LogDebug("Exiting");
            return theReturn;
        }

        /// <summary>
        /// Returns an empty string. The two shorter overloads both forward here, so they return an
        /// empty string too.
        /// </summary>
        public string GetProcessDataXml(WFContext theContext, string theReferenceId, string theReferenceId2, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType[] theTypes, SVDateTime svDT)
        {
            return String.Empty;
        }


        /// <summary>
        /// Passes null as the reference id. With six arguments, the call resolves to the overload
        /// that takes one reference id.
        /// </summary>
        public string GetProcessDataXml(WFContext theContext, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType[] theTypes, SVDateTime svDT)
        {
            return GetProcessDataXml(theContext, null, thePrefix, theNamespaceUri, theTypes, svDT);
        }



        /// <summary>
        /// The (string)null cast fills theReferenceId2, so the call picks the seven-parameter
        /// overload.
        /// </summary>
        public string GetProcessDataXml(WFContext theContext, string theReferenceId, string thePrefix, string theNamespaceUri, WorkflowXmlDataSourceReturnType[] theTypes, SVDateTime svDT)
        {
            return GetProcessDataXml(theContext, theReferenceId, (string)null, thePrefix, theNamespaceUri, theTypes, svDT);
        }





        /// <summary>
        /// Build an XML string from the data in the specified process state.
        /// </summary>
        /// <param name="theContext">the workflow context</param>
        /// <param name="theProcessDef">the process DEF for which to build an XML node</param>
        /// <param name="theProcess">the process for which to build an XML node</param>
        /// <param name="thePrefix">the namespace prefix to use when creating nodes in the Xml document</param>
        /// <param name="theNamespaceUri">the namespace URI to use when creating nodes in the Xml document</param>
        /// <returns>an XML string from the data in the scpecified process state</returns>
        /// 
        public async Task<string> GetProcessStateXml(WFContext theContext, WFProcDefModel theProcessDef, WFProcessModel theProcess, string thePrefix, string theNamespaceUri)
        {
            // Wraps one ProcessState element in its own document and serializes it without
            // indentation through this class's GetString.
            XmlDocument theXmlDocument = new XmlDocument();
            XmlNode theXmlNode = await GetProcessStateNode(theContext, theProcessDef, theProcess, theXmlDocument, thePrefix, theNamespaceUri);
            theXmlDocument.AppendChild(theXmlNode);
            return GetString(theXmlDocument, false);
        }

        /// <summary>
        /// Build an XmlNode from the data in the specified process state.
        /// </summary>
        /// <param name="theContext">the workflow context</param>
        /// <param name="theProcessDef">the process DEF for which to build an XML node</param>
        /// <param name="theProcess">the process for which to build an XML node</param>
        /// <param name="theXmlDocument">the Xml document to which nodes should be added</param>
        /// <param name="thePrefix">the namespace prefix to use when creating nodes in the Xml document</param>
        /// <param name="theNamespaceUri">the namespace URI to use when creating nodes in the Xml document</param>
        /// <returns>an XmlNode from the data in the scpecified process state</returns>
        /// 
        private async Task<XmlNode> GetProcessStateNode(WFContext theContext, WFProcDefModel theProcessDef, WFProcessModel theProcess, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {


            // ProcessDefinition and CurrentUser appear only when theProcessDef is not null, and
            // Process only when theProcess is not null. With both null, the result is an empty
            // ProcessState element.
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "ProcessState", theNamespaceUri);

            if (theProcessDef != null)
            {
                XmlNode theChildNode = GetProcessDefinitionNode(theProcessDef, theProcess, theContext, theXmlDocument, thePrefix, theNamespaceUri);
                theNewNode.AppendChild(theChildNode);
                // CurrentUser comes from the logged-in user id on finxContext, not from any
                // argument. Value throws InvalidOperationException when that id is null, and a
                // null user leaves CurrentUser out.
                var user = await userService.GetById(finxContext.LoggedInUserId.Value);
                UserModel theUser = user.Result;
                if (theUser != null)
                {
                    theChildNode = GetUserNode(theUser, theXmlDocument, thePrefix, "CurrentUser", theNamespaceUri);
                    theNewNode.AppendChild(theChildNode);
                }
            }

            if (theProcess != null)
            {
                XmlNode theChildNode = await GetProcessNode(theProcess, theContext, theXmlDocument, thePrefix, theNamespaceUri);
                theNewNode.AppendChild(theChildNode);
            }

            return theNewNode;
        }

        /// <summary>
        /// Build an XmlNode from the data in the specified process.
        /// </summary>
        /// <param name="theProcess">the process for which to build an XML node</param>
        /// <param name="theContext">the workflow context</param>
        /// <param name="theXmlDocument">the Xml document to which nodes should be added</param>
        /// <param name="thePrefix">the namespace prefix to use when creating nodes in the Xml document</param>
        /// <param name="theNamespaceUri">the namespace URI to use when creating nodes in the Xml document</param>
        /// <returns>an XmlNode from the data in the scpecified process</returns>
        private async Task<XmlNode> GetProcessNode(WFProcessModel theProcess, WFContext theContext, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            // Children are added in a fixed order: Name, three date pairs, Status, Inactive,
            // SwimLaneDefinitions, SwimLaneInstances, ProcessDefinition, Originator and
            // AssignmentList. Any exception that escapes the steps below is logged and the method
            // returns null; GetProcessListNode then drops that process.
            _logger.LogDebug("Entering");

            XmlNode theReturn = null;

            try
            {
                string theDateString;
                string theDateTicks;
                XmlNode theChildNode;
                string theUser;
                UserModel originatorUser = null;

                XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "Process", theNamespaceUri);

                XmlAttribute theAttribute = CreateAttribute(theXmlDocument, thePrefix, "id", theNamespaceUri);
                theAttribute.Value = theProcess.ID.ToString();
                theNewNode.Attributes.Append(theAttribute);
                theAttribute = CreateAttribute(theXmlDocument, thePrefix, "ordinal", theNamespaceUri);
                // The ordinal attribute carries the process ID, the same value as id.
                theAttribute.Value = theProcess.ID.ToString();

                theNewNode.Attributes.Append(theAttribute);

                CreateAndAppendNode(theXmlDocument, thePrefix, "Name", theNamespaceUri, theNewNode, theProcess.Name);

                // Each date gives a text form and a ticks form from one call. An unset date gives
                // an empty string and "0".
                GetStringAndTicks(theProcess.CreationDate, theProcess.svDt, out theDateString, out theDateTicks);

                CreateAndAppendNode(theXmlDocument, thePrefix, "CreatedDate", theNamespaceUri, theNewNode, theDateString);

                CreateAndAppendNode(theXmlDocument, thePrefix, "CreatedDateTicks", theNamespaceUri, theNewNode, theDateTicks);

                GetStringAndTicks(theProcess.DueDate, theProcess.svDt, out theDateString, out theDateTicks);

                CreateAndAppendNode(theXmlDocument, thePrefix, "DueDate", theNamespaceUri, theNewNode, theDateString);

                CreateAndAppendNode(theXmlDocument, thePrefix, "DueDateTicks", theNamespaceUri, theNewNode, theDateTicks);

                GetStringAndTicks(theProcess.CompletionDate, theProcess.svDt, out theDateString, out theDateTicks);

                CreateAndAppendNode(theXmlDocument, thePrefix, "CompletedDate", theNamespaceUri, theNewNode, theDateString);

                CreateAndAppendNode(theXmlDocument, thePrefix, "CompletedDateTicks", theNamespaceUri, theNewNode, theDateTicks);

                // Status and Inactive are written with ToString, so the output is the enum member
                // name and True or False.
                CreateAndAppendNode(theXmlDocument, thePrefix, "Status", theNamespaceUri, theNewNode, theProcess.Status.ToString());

                CreateAndAppendNode(theXmlDocument, thePrefix, "Inactive", theNamespaceUri, theNewNode, theProcess.Inactive.ToString());

                // The definition attached by GetXml drives the swim lane and definition elements.
                // The ProcessDefinition child repeats the SwimLaneDefinitions list inside itself.
                WFProcDefModel theProcessDef = theProcess.WFProcDefModel;

                theChildNode = GetSwimLaneDefinitionsNode(theContext, theProcessDef, theXmlDocument, thePrefix, theNamespaceUri);

                theNewNode.AppendChild(theChildNode);

                theChildNode = await GetSwimLaneInstancesNode(theProcessDef, theProcess, theContext, theXmlDocument, thePrefix, theNamespaceUri);

                theNewNode.AppendChild(theChildNode);

                theChildNode = GetProcessDefinitionNode(theProcessDef, theProcess, theContext, theXmlDocument, thePrefix, theNamespaceUri);

                theNewNode.AppendChild(theChildNode);

                try
                {

                    // A null Originator leaves the Originator element out. A name the user service
                    // returns no user for still yields an empty Originator element, because
                    // GetUserNode accepts null.
                    theUser = theProcess.Originator;
                    if (theUser != null)
                    {

                        originatorUser = (await userService.GetByName(theUser)).Result;


                        theChildNode = GetUserNode(originatorUser, theXmlDocument, thePrefix, "Originator", theNamespaceUri);

                        theNewNode.AppendChild(theChildNode);
                    }
                }
                catch (Exception exception)
                {
                    // A failed lookup is logged as a warning, and the rest of the process element
                    // is still built.
                    _logger.LogWarning("Exception thrown (probably could not open site '{0}' or the user is no longer in the SharePoint site -- continuing): {1}", theProcessDef.Context, exception.ToString());
                }

                // Copies the assignments into a local list, so the filtering and sorting below do
                // not change theProcess._WFAssignment itself.
                ArrayList theAssignmentList = new ArrayList();


                foreach (WFAssignmentModel currentAssignment in theProcess._WFAssignment)
                {
                    // Assignments without their own SVDateTime borrow the process's, so their
                    // dates are localized the same way.
                    if (currentAssignment.svDT == null)
                    {
                        currentAssignment.svDT = theProcess.svDt;
                    }

                    // GetAssignmentNode needs this back-reference, because it reads
                    // WFProcess.WFProcDefModel to find the activity definition.
                    currentAssignment.WFProcess = theProcess;
                    theAssignmentList.Add(currentAssignment);
                }

                //*** begin exclude approved assignment check
                if (!theContext.IncludeAutoApproved)
                {
                    for (int i = 0; i < theAssignmentList.Count; i++)
                    {
                        WFAssignmentModel assignment = (WFAssignmentModel)theAssignmentList[i];
                        if (assignment.AutoApproved)
                        {
                            // Decrementing i after RemoveAt keeps the loop on the element that
                            // slid into slot i. With [A auto, B auto, C], both A and B are removed
                            // and C is still checked.
                            theAssignmentList.RemoveAt(i--);
                        }
                    }
                }
                //*** end exclude approved assignment check

                //now sort list by completion date if flag is set
                theAssignmentList.Sort(new AssignmentCreationDateComparer());
                // The list is first sorted newest-assigned first. When the setting is on it is
                // sorted again by completion date, and that comparer breaks its own ties by
                // assignment date.
                bool blnSortByCompletionDate = false;

                {
                    // The setting is read from configuration on every call, through a context
                    // built from finxContext. IsAffirmative decides which stored values count as
                    // on.
                    var theCtx = new SVConfigurationContext(this.finxContext, _loggerFactory);
                    blnSortByCompletionDate = SVUtility.IsAffirmative(_configurationFactoryDefaultImpl.GetConfiguration(theCtx).GetValue(Constants.SortProcessHistoryByCompletionDate));
                }

                if (blnSortByCompletionDate)
                {
                    theAssignmentList.Sort(new AssignmentCompletionDateComparer());
                }

                // AssignmentList is written even when no assignments remain, as an empty element.
                theChildNode = await GetAssignmentListNode(theAssignmentList, theContext, theXmlDocument, thePrefix, "AssignmentList", theNamespaceUri);
                theNewNode.AppendChild(theChildNode);

                theReturn = theNewNode;
            }
            catch (Exception exception)
            {
                // A failure anywhere in this method ends here, including in assignment or swim
                // lane building. One bad process is skipped instead of failing the whole list.
                _logger.LogError("Exception thrown (continuing): {0}", exception.ToString());
            }

            _logger.LogDebug("Exiting");

            return theReturn;
        }

        /// <summary>
        /// Build an XmlNode from the data in the specified list of assignments.
        /// </summary>
        /// <param name="theAssignments">the list of assignments for which to build an XML node</param>
        /// <param name="theContext">the workflow context</param>
        /// <param name="theXmlDocument">the Xml document to which nodes should be added</param>
        /// <param name="thePrefix">the namespace prefix to use when creating nodes in the Xml document</param>
        /// <param name="theLocalName">the local name to use when creating nodes in the Xml document</param>
        /// <param name="theNamespaceUri">the namespace URI to use when creating nodes in the Xml document</param>
        /// <returns>an XmlNode from the data in the scpecified list of assignments</returns>
        /// 
        private async Task<XmlNode> GetAssignmentListNode(IList theAssignments, WFContext theContext, XmlDocument theXmlDocument, string thePrefix, string theLocalName, string theNamespaceUri)
        {
            // Writes one Assignment element per entry, in list order, so GetProcessNode's sort
            // decides the XML order.
            _logger.LogDebug("Entering");

            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, theLocalName, theNamespaceUri);

            foreach (WFAssignmentModel theAssignment in theAssignments)
            {
                // Exceptions from GetAssignmentNode are not caught here. They reach the handler in
                // GetProcessNode.
                XmlNode theChildNode = await GetAssignmentNode(theAssignment, theContext, theXmlDocument, thePrefix, "Assignment", theNamespaceUri);

                theNewNode.AppendChild(theChildNode);
            }
            _logger.LogDebug("Exiting");

            return theNewNode;
        }


        /// <summary>
        /// Builds an Assignment element with id and ordinal, the note as Comment lines and as
        /// FullComment, Status text, four date pairs and the activity Definition. An Assignee
        /// element is added when Actor is set. theAssignment.WFProcess must be set, as
        /// GetProcessNode does, because the definition lookup reads it.
        /// </summary>
        private async Task<XmlNode> GetAssignmentNode(WFAssignmentModel theAssignment, WFContext theContext, XmlDocument theXmlDocument, string thePrefix, string theLocalName, string theNamespaceUri)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, theLocalName, theNamespaceUri);

            XmlAttribute theAttribute = CreateAttribute(theXmlDocument, thePrefix, "id", theNamespaceUri);
            theAttribute.Value = theAssignment.ID.ToString();

            theNewNode.Attributes.Append(theAttribute);
            theAttribute = CreateAttribute(theXmlDocument, thePrefix, "ordinal", theNamespaceUri);
            // The ordinal attribute repeats the assignment ID.
            theAttribute.Value = theAssignment.ID.ToString();

            theNewNode.Attributes.Append(theAttribute);

            // The note is written twice: split into Line elements by GetCommentNode and whole by
            // GetFullCommentNode.
            theNewNode.AppendChild(GetCommentNode(theAssignment.Note, theXmlDocument, thePrefix, theNamespaceUri));

            theNewNode.AppendChild(GetFullCommentNode(theAssignment.Note, theXmlDocument, thePrefix, theNamespaceUri));

            CreateAndAppendNode(theXmlDocument, thePrefix, "Status", theNamespaceUri, theNewNode, getStatusText(theAssignment));

            string theDateString;

            string theDateTicks;

            // AssignedDate is written under the CreatedDate name.
            GetStringAndTicks(theAssignment.AssignedDate, theAssignment.svDT, out theDateString, out theDateTicks);

            CreateAndAppendNode(theXmlDocument, thePrefix, "CreatedDate", theNamespaceUri, theNewNode, theDateString);

            CreateAndAppendNode(theXmlDocument, thePrefix, "CreatedDateTicks", theNamespaceUri, theNewNode, theDateTicks);

            GetStringAndTicks(theAssignment.ReviewDate, theAssignment.svDT, out theDateString, out theDateTicks);

            CreateAndAppendNode(theXmlDocument, thePrefix, "ReviewDate", theNamespaceUri, theNewNode, theDateString);

            CreateAndAppendNode(theXmlDocument, thePrefix, "ReviewDateTicks", theNamespaceUri, theNewNode, theDateTicks);

            GetStringAndTicks(theAssignment.DueDate, theAssignment.svDT, out theDateString, out theDateTicks);

            CreateAndAppendNode(theXmlDocument, thePrefix, "DueDate", theNamespaceUri, theNewNode, theDateString);

            CreateAndAppendNode(theXmlDocument, thePrefix, "DueDateTicks", theNamespaceUri, theNewNode, theDateTicks);

            GetStringAndTicks(theAssignment.CompletedDate, theAssignment.svDT, out theDateString, out theDateTicks);

            CreateAndAppendNode(theXmlDocument, thePrefix, "CompletedDate", theNamespaceUri, theNewNode, theDateString);

            CreateAndAppendNode(theXmlDocument, thePrefix, "CompletedDateTicks", theNamespaceUri, theNewNode, theDateTicks);

            WFActivityDefModel theActivityDef = null;

            if (theAssignment.WFProcess != null)
            {
                // Uses the first activity definition whose InternalTag matches the assignment's.
                theActivityDef = theAssignment.WFProcess.WFProcDefModel.WFActivityDef.Where(x => x.InternalTag == theAssignment.InternalTag).FirstOrDefault();
            }

            XmlNode theDefinitionNode = GetActivityDefNode(theActivityDef, theAssignment.WFProcess.WFProcDefModel, theContext, theXmlDocument, thePrefix, "Definition", theNamespaceUri);

            theNewNode.AppendChild(theDefinitionNode);

            // Assignee is added only for a non-empty Actor. For an Actor of only spaces, the inner
            // IsNullOrWhiteSpace check leaves the user null, which gives an empty Assignee
            // element.
            if ((theAssignment.Actor != null) && (theAssignment.Actor.Length > 0))
            {
                WFProcessModel theProcess = theAssignment.WFProcess;

                var theProcessDef = theProcess.WFProcDefModel;

                try
                {
                    UserModel assignmentUser = null;
                    if (!(string.IsNullOrWhiteSpace(theAssignment.Actor)))
                    {
                        assignmentUser = (await userService.GetByName(theAssignment.Actor)).Result;
                    }


                    XmlNode theUserNode = GetUserNode(assignmentUser, theXmlDocument, thePrefix, "Assignee", theNamespaceUri);

                    theNewNode.AppendChild(theUserNode);
                }
                catch (Exception)
                {
                    // The handler repeats the same lookup and append. If that throws again, the
                    // exception leaves this method, and GetProcessNode logs it and drops the
                    // process.
                    UserModel assignmentUser = null;
                    if (!(string.IsNullOrWhiteSpace(theAssignment.Actor)))
                    {
                        assignmentUser = (await userService.GetByName(theAssignment.Actor)).Result;
                    }


                    XmlNode theUserNode = GetUserNode(assignmentUser, theXmlDocument, thePrefix, "Assignee", theNamespaceUri);

                    theNewNode.AppendChild(theUserNode);
                }
            }

            return theNewNode;
        }

        /// <summary>
        /// Builds a Definition element from the activity definition. A SwimLane child is added when
        /// its Performer names a performer definition of theProcessDef.
        /// </summary>
        private XmlNode GetActivityDefNode(WFActivityDefModel theActivityDef, WFProcDefModel theProcessDef, WFContext theContext, XmlDocument theXmlDocument, string thePrefix, string theLocalName, string theNamespaceUri)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, theLocalName, theNamespaceUri);

            XmlAttribute theAttribute = CreateAttribute(theXmlDocument, thePrefix, "id", theNamespaceUri);
            theAttribute.Value = theActivityDef.ID.ToString();

            theNewNode.Attributes.Append(theAttribute);

            XmlNode theChildNode = null;

            theChildNode = CreateNode(theXmlDocument, thePrefix, "Name", theNamespaceUri);
            theChildNode.InnerText = theActivityDef.Name;

            theNewNode.AppendChild(theChildNode);

            theChildNode = CreateNode(theXmlDocument, thePrefix, "Description", theNamespaceUri);
            theChildNode.InnerText = theActivityDef.Description;

            theNewNode.AppendChild(theChildNode);

            theChildNode = CreateNode(theXmlDocument, thePrefix, "Duration", theNamespaceUri);
            // Duration keeps the raw number, and DurationString holds the formatted form below.
            theChildNode.InnerText = theActivityDef.Duration.ToString();

            theNewNode.AppendChild(theChildNode);

            theChildNode = CreateNode(theXmlDocument, thePrefix, "DurationString", theNamespaceUri);
            // Duration is passed as the hours argument of TimeSpan(days, hours, minutes, seconds,
            // milliseconds). A Duration of 30 becomes one day and six hours before
            // SVUtility.GetTimeSpan formats it.
            theChildNode.InnerText = SVUtility.GetTimeSpan(new TimeSpan(0, theActivityDef.Duration, 0, 0, 0));

            theNewNode.AppendChild(theChildNode);

            theChildNode = CreateNode(theXmlDocument, thePrefix, "Type", theNamespaceUri);
            theChildNode.InnerText = theActivityDef.Type.ToString();

            theNewNode.AppendChild(theChildNode);

            if ((theActivityDef.Performer != null) && (theActivityDef.Performer.Length > 0))
            {
                // Uses the first performer definition with a matching name. No match means no
                // SwimLane element.
                WFPerformerDefModel thePerformerDef = theProcessDef.WFPerformerDef.Where(x => x.Name == theActivityDef.Performer).FirstOrDefault();


                if (thePerformerDef != null)
                {
                    int ordinal;

                    // Hashtable returns null for a missing key, which marks a name that has no
                    // number yet. The first time a name appears it takes lastOrdinal, and the
                    // counter moves on.
                    if (performerDefToOrdinal[thePerformerDef.Name] != null)
                    {
                        ordinal = (int)performerDefToOrdinal[thePerformerDef.Name];
                    }
                    else
                    {
                        ordinal = lastOrdinal++;

                        performerDefToOrdinal[thePerformerDef.Name] = ordinal;
                    }
                    XmlNode theSwimLaneNode = GetPerformerDefNode(thePerformerDef, theContext, theXmlDocument, thePrefix, "SwimLane", theNamespaceUri, ordinal);

                    theNewNode.AppendChild(theSwimLaneNode);
                }
            }

            return theNewNode;
        }

        /// <summary>
        /// Builds a swim lane element whose ordinal attribute is the number the caller gives, with
        /// Name and Type children.
        /// </summary>
        private XmlNode GetPerformerDefNode(WFPerformerDefModel thePerformerDef, WFContext theContext, XmlDocument theXmlDocument, string thePrefix, string theLocalName, string theNamespaceUri, int theOrdinal)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, theLocalName, theNamespaceUri);

            XmlAttribute theAttribute = CreateAttribute(theXmlDocument, thePrefix, "ordinal", theNamespaceUri);
            theAttribute.Value = theOrdinal.ToString();

            theNewNode.Attributes.Append(theAttribute);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Name", theNamespaceUri, theNewNode, thePerformerDef.Name.ToString());

            CreateAndAppendNode(theXmlDocument, thePrefix, "Type", theNamespaceUri, theNewNode, thePerformerDef.Type.ToString());

            return theNewNode;
        }

        /// <summary>
        /// Public wrapper that returns SVUtility's status text for the assignment.
        /// </summary>
        public string getStatusText(WFAssignmentModel theAssignment)
        {
            return SVUtility.GetStatusText(theAssignment);
        }

        /// <summary>
        /// Turns "\r\n" into "\n" and writes each line as a Line element, so "ok\r\nsee file" gives
        /// two Line elements, "ok" and "see file". Text without a line break gives one Line, and a
        /// lone "\r" is not treated as a break.
        /// </summary>
        private XmlNode GetCommentNode(string theComment, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            theComment = SVUtility.SafeToString(theComment).Replace("\r\n", "\n");

            string[] lineArray = theComment.Split(new char[] { '\n' });

            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "Comment", theNamespaceUri);

            for (int i = 0; i < lineArray.Length; i++)
            {
                XmlNode theChildNode = CreateNode(theXmlDocument, thePrefix, "Line", theNamespaceUri);

                theChildNode.InnerText = lineArray[i];

                theNewNode.AppendChild(theChildNode);
            }

            return theNewNode;
        }

        /// <summary>
        /// Writes the note as the FullComment text, unsplit and without line-break normalization.
        /// </summary>
        private XmlNode GetFullCommentNode(string theComment, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "FullComment", theNamespaceUri);

            theNewNode.InnerText = SVUtility.SafeToString(theComment);

            return theNewNode;
        }

        /// <summary>
        /// Always returns an element named theLocalName. FullName, Email and LoginName are added
        /// only for a non-null user, so an unresolved user still appears as an empty element.
        /// </summary>
        private XmlNode GetUserNode(UserModel currentUser, XmlDocument theXmlDocument, string thePrefix, string theLocalName, string theNamespaceUri)
        {
            _logger.LogDebug("Entering");

            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, theLocalName, theNamespaceUri);

            if (currentUser != null)
            {
                XmlNode theChildNode = CreateNode(theXmlDocument, thePrefix, "FullName", theNamespaceUri);
                theChildNode.InnerText = currentUser.DisplayName;
                theNewNode.AppendChild(theChildNode);
                theChildNode = CreateNode(theXmlDocument, thePrefix, "Email", theNamespaceUri);
                theChildNode.InnerText = currentUser.Email;
                theNewNode.AppendChild(theChildNode);
                theChildNode = CreateNode(theXmlDocument, thePrefix, "LoginName", theNamespaceUri);
                theChildNode.InnerText = currentUser.UserName;
                theNewNode.AppendChild(theChildNode);
            }

            _logger.LogDebug("Exiting");

            return theNewNode;
        }

        /// <summary>
        /// Builds one SwimLaneInstance per performer definition that belongs to theProcessDef. Each
        /// one receives the process's performers for that lane.
        /// </summary>
        private async Task<XmlNode> GetSwimLaneInstancesNode(WFProcDefModel theProcessDef, WFProcessModel theProcess, WFContext theContext, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "SwimLaneInstances", theNamespaceUri);

            // Keeps only performer definitions whose ProcDefID equals the definition's ID.
            // GetSwimLaneDefinitionsNode uses the same filter, so instances and definitions line
            // up one to one.
            List<WFPerformerDefModel> thePerformers = theProcessDef.WFPerformerDef.Where(x => x.ProcDefID == theProcessDef.ID).ToList();

            foreach (WFPerformerDefModel thePerformerDef in thePerformers)
            {
                // Sets the back-reference from each performer definition to its process definition
                // on the shared model objects.
                thePerformerDef.WfProcDef = theProcessDef;
                // A performer belongs to this lane when its PerformerDefName matches and its
                // OriginalProcId is this process. Performers recorded under another process ID are
                // left out.
                List<WFPerformerModel> Performers = theProcess.WFPerformer.Where(x => x.PerformerDefName == thePerformerDef.Name && x.OriginalProcId == theProcess.ID).ToList();

                XmlNode theChildNode = await GetSwimLaneInstanceNode(theContext, theProcessDef, thePerformerDef, Performers, theXmlDocument, thePrefix, theNamespaceUri);

                theNewNode.AppendChild(theChildNode);
            }
            return theNewNode;
        }

        /// <summary>
        /// Always writes Name, Description and SwimLaneSignature. The participant elements follow
        /// only when the lane has performers.
        /// </summary>
        private async Task<XmlNode> GetSwimLaneInstanceNode(WFContext theContext, WFProcDefModel theProcessDef, WFPerformerDefModel thePerformerDef, List<WFPerformerModel> thePerformers, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            _logger.LogDebug("Entering");

            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "SwimLaneInstance", theNamespaceUri);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Name", theNamespaceUri, theNewNode, thePerformerDef.Name);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Description", theNamespaceUri, theNewNode, thePerformerDef.Description);

            CreateAndAppendNode(theXmlDocument, thePrefix, "SwimLaneSignature", theNamespaceUri, theNewNode, thePerformerDef.ID.ToString());

            if (thePerformers != null && thePerformers.Count() > 0)
            {
                try
                {


                    XmlNode theChildNode = CreateNode(theXmlDocument, thePrefix, "WorkflowParticipants", theNamespaceUri);
                    // Caches users by login name within this lane, so a name repeated among the
                    // performers is looked up once. Names that resolve to null are not cached and
                    // are looked up each time.
                    Dictionary<string, UserModel> userMapping = new Dictionary<string, UserModel>();
                    for (int i = 0; i < thePerformers.Count; i++)
                    {
                        var thePerformer = thePerformers.ElementAt(i);

                        string theLoginName = thePerformer.Name;

                        try
                        {
                            if (!string.IsNullOrEmpty(theLoginName))
                            {
                                UserModel assigneeUser;
                                if (userMapping.ContainsKey(theLoginName))
                                {
                                    assigneeUser = userMapping[theLoginName];
                                }
                                else
                                {
                                    assigneeUser = (await userService.GetByName(theLoginName)).Result;
                                    if(assigneeUser != null)
                                    userMapping.Add(theLoginName, assigneeUser);
                                }


                                // Each participant is written twice: directly under
                                // SwimLaneInstance and inside WorkflowParticipants. Two separate
                                // nodes are built because an XmlNode has one parent, and appending
                                // the same node again would move it.
                                XmlNode theUserNode = GetUserNode(assigneeUser, theXmlDocument, thePrefix, "WorkflowParticipant", theNamespaceUri);

                                theNewNode.AppendChild(theUserNode);

                                theUserNode = GetUserNode(assigneeUser, theXmlDocument, thePrefix, "WorkflowParticipant", theNamespaceUri);

                                theChildNode.AppendChild(theUserNode);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failure for one performer is logged and the loop moves on, so one
                            // bad name does not drop the others.
                            _logger.LogWarning("Exception thrown (continuing): {0}", exception.ToString());
                        }
                    }

                    // WorkflowParticipants is appended after the loop, so it follows all the
                    // direct WorkflowParticipant children.
                    theNewNode.AppendChild(theChildNode);
                }
                catch (Exception exception)
                {
                    _logger.LogWarning("Exception thrown (continuing): {0}", exception.ToString());
                }
            }

            _logger.LogDebug("Exiting");

            return theNewNode;
        }

        /// <summary>
        /// Produces a display string and a tick count for one date. Both come from the same
        /// DateTime, so the ticks always match the shown time. The string uses the current
        /// culture's default DateTime format.
        /// </summary>
        private void GetStringAndTicks(DateTime? theDateTime, SVDateTime svDT, out string theDateString, out string theDateTicks)
        {
            theDateString = "";

            theDateTicks = "0";

            // A null date or DateTime.MinValue keeps the empty text and ticks "0", so an unset due
            // or completion date stays empty. A set date without an SVDateTime falls through to
            // the current UTC time.
            if (theDateTime != null && theDateTime != DateTime.MinValue && svDT != null)
            {
                // convert to local time zone
                DateTime ldt = svDT.GetLocalizedTime(theDateTime.Value);
                theDateString = ldt.ToString();
                theDateTicks = ldt.Ticks.ToString();
            }
            else if (theDateTime != null && theDateTime != DateTime.MinValue)
            {
                DateTime ldt = DateTime.UtcNow;
                theDateString = ldt.ToString();
                theDateTicks = ldt.Ticks.ToString();
            }
        }

        /// <summary>
        /// Builds a ProcessDefinition element with id, ordinal, Name, Description, Duration, its
        /// formatted form and nested SwimLaneDefinitions. The ordinal repeats the definition ID.
        /// </summary>
        private XmlNode GetProcessDefinitionNode(WFProcDefModel theProcessDef, WFProcessModel theProcess, WFContext theContext, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "ProcessDefinition", theNamespaceUri);

            XmlAttribute theAttribute = CreateAttribute(theXmlDocument, thePrefix, "id", theNamespaceUri);
            theAttribute.Value = theProcessDef.ID.ToString();

            theNewNode.Attributes.Append(theAttribute);
            theAttribute = CreateAttribute(theXmlDocument, thePrefix, "ordinal", theNamespaceUri);
            theAttribute.Value = theProcessDef.ID.ToString();

            theNewNode.Attributes.Append(theAttribute);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Name", theNamespaceUri, theNewNode, theProcessDef.Name);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Description", theNamespaceUri, theNewNode, theProcessDef.Description);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Duration", theNamespaceUri, theNewNode, theProcessDef.Duration.ToString());

            // Duration is treated as hours here too, as in GetActivityDefNode.
            CreateAndAppendNode(theXmlDocument, thePrefix, "DurationString", theNamespaceUri, theNewNode, SVUtility.GetTimeSpan(new TimeSpan(0, theProcessDef.Duration, 0, 0, 0)));

            XmlNode theChildNode = GetSwimLaneDefinitionsNode(theContext, theProcessDef, theXmlDocument, thePrefix, theNamespaceUri);

            theNewNode.AppendChild(theChildNode);

            return theNewNode;
        }

        /// <summary>
        /// With a non-empty prefix the attribute is namespace-qualified. With a null or empty
        /// prefix it is a plain attribute, and theNamespaceUri is ignored.
        /// </summary>
        private XmlAttribute CreateAttribute(XmlDocument theXmlDocument, string thePrefix, string theLocalName, string theNamespaceUri)
        {
            XmlAttribute theNewAttribute = null;

            if ((thePrefix != null) && (thePrefix.Length > 0))
            {
                theNewAttribute = theXmlDocument.CreateAttribute(thePrefix, theLocalName, theNamespaceUri);
            }
            else
            {
                theNewAttribute = theXmlDocument.CreateAttribute(theLocalName);
            }
            return theNewAttribute;
        }

        /// <summary>
        /// Builds a container with one Process element for each process that GetProcessNode built
        /// without error. A CurrentUser element follows them.
        /// </summary>
        private async Task<XmlNode> GetProcessListNode(IList theProcesses,

            WFContext theContext, XmlDocument theXmlDocument,
             string thePrefix, string theLocalName, string theNamespaceUri,
            UserModel currentUser)
        {
            _logger.LogDebug("Entering");

            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, theLocalName, theNamespaceUri);

            foreach (WFProcessModel theProcess in theProcesses)
            {
                XmlNode theChildNode = await GetProcessNode(theProcess, theContext, theXmlDocument, thePrefix, theNamespaceUri);

                if (theChildNode != null)
                {
                    theNewNode.AppendChild(theChildNode);

                }

            }

            // With a non-null currentUser and a non-empty list, the first pass appends CurrentUser
            // and breaks, so exactly one is added. An empty list or a null user adds none.
            if (theProcesses.Count > 0)
            {
                foreach (WFProcessModel theProcess in theProcesses)
                {
                    var theProcessDef = theProcess.WFProcDefModel;

                    try
                    {
                        if (currentUser != null)
                        {
                            XmlNode theChildNode = GetUserNode(currentUser, theXmlDocument, thePrefix, "CurrentUser", theNamespaceUri);

                            theNewNode.AppendChild(theChildNode);

                            break;
                        }
                    }
                    catch (Exception exception)
                    {
                        _logger.LogWarning("Exception thrown {0}", exception.ToString());
                    }
                }
            }
            _logger.LogDebug("Exiting");

            return theNewNode;
        }

        /// <summary>
        /// Shared shortcut that creates a text-only element and appends it to theParentNode in one
        /// step.
        /// </summary>
        private void CreateAndAppendNode(XmlDocument theXmlDocument, string thePrefix,
            string theLocalName, string theNamespaceUri, XmlNode theParentNode, string theValue)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix,
                theLocalName, theNamespaceUri);
            theNewNode.InnerText = theValue;
            theParentNode.AppendChild(theNewNode);

        }

        /// <summary>
        /// Writes each performer definition of theProcessDef as a SwimLaneDefinition. It also sets
        /// each definition's WfProcDef back-reference.
        /// </summary>
        private XmlNode GetSwimLaneDefinitionsNode(WFContext theContext, WFProcDefModel theProcessDef, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "SwimLaneDefinitions", theNamespaceUri);

            List<WFPerformerDefModel> thePerformerDefs = theProcessDef.WFPerformerDef.Where(x => x.ProcDefID == theProcessDef.ID).ToList();
            foreach (WFPerformerDefModel thePerformerDef in thePerformerDefs)
            {
                thePerformerDef.WfProcDef = theProcessDef;
                XmlNode theSwimLaneDefinitionNode = GetSwimLaneDefinitionNode(theContext, theProcessDef, thePerformerDef, theXmlDocument, thePrefix, theNamespaceUri);

                theNewNode.AppendChild(theSwimLaneDefinitionNode);
            }
            return theNewNode;
        }
        /// <summary>
        /// The performer definition's ID goes out as SwimLaneSignature, the same field
        /// SwimLaneInstance writes, so the two can be matched.
        /// </summary>
        private XmlNode GetSwimLaneDefinitionNode(WFContext theContext, WFProcDefModel theProcessDef, WFPerformerDefModel thePerformerDef, XmlDocument theXmlDocument, string thePrefix, string theNamespaceUri)
        {
            XmlNode theNewNode = CreateNode(theXmlDocument, thePrefix, "SwimLaneDefinition", theNamespaceUri);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Name", theNamespaceUri, theNewNode, thePerformerDef.Name);

            CreateAndAppendNode(theXmlDocument, thePrefix, "Description", theNamespaceUri, theNewNode, thePerformerDef.Description);

            CreateAndAppendNode(theXmlDocument, thePrefix, "SwimLaneSignature", theNamespaceUri, theNewNode, thePerformerDef.ID.ToString());

            return theNewNode;
        }

        /// <summary>
        /// With a non-empty prefix the element is created in theNamespaceUri under that prefix.
        /// Otherwise it is created by local name only, with no namespace.
        /// </summary>
        private XmlNode CreateNode(XmlDocument theXmlDocument, string thePrefix,
            string theLocalName, string theNamespaceUri)
        {
            _logger.LogDebug("Entering");
            XmlNode theNewNode = null;

            if ((thePrefix != null) && (thePrefix.Length > 0))
            {
                theNewNode = theXmlDocument.CreateElement(thePrefix, theLocalName, theNamespaceUri);
            }
            else
            {
                theNewNode = theXmlDocument.CreateElement(theLocalName);
            }
            _logger.LogDebug("Exiting");

            return theNewNode;
        }

        /// <summary>
        /// Serializes a node, or a whole document, to a string; theIndent chooses indented or
        /// single-line output. Closing the writer flushes it before the StringWriter text is read.
        /// </summary>
        public static string GetString(XmlNode theNode, bool theIndent)
        {
            StringWriter theStringWriter = new StringWriter();
            XmlTextWriter theTextWriter = new XmlTextWriter(theStringWriter);
            if (theIndent)
            {
                theTextWriter.Formatting = Formatting.Indented;
            }
            else
            {
                theTextWriter.Formatting = Formatting.None;
            }

            theNode.WriteTo(theTextWriter);

            theTextWriter.Close();
            return theStringWriter.ToString();

        }

        //used for sorting Assignment lists by date created
        public class AssignmentCreationDateComparer : IComparer
        {
            /// <summary>
            /// Sorts assignments newest-assigned first, because y is compared with x. Every
            /// assignment must have an AssignedDate, since Value throws InvalidOperationException
            /// on null.
            /// </summary>
            public int Compare(object x, object y)
            {
                var XAssignment = (WFAssignmentModel)x;
                var YAssignment = (WFAssignmentModel)y;
                return YAssignment.AssignedDate.Value.CompareTo(XAssignment.AssignedDate.Value);
            }
        }
        //used for sorting Assignment lists by date completed
        public class AssignmentCompletionDateComparer : IComparer
        {
            /// <summary>
            /// Orders by completion date, latest first, then by assignment date, latest first.
            /// Completion ticks of 200, 100 and MinValue sort as MinValue, 200, 100, since MinValue
            /// is treated as MaxValue. Every assignment needs CompletedDate and AssignedDate
            /// values.
            /// </summary>
            public int Compare(object x, object y)
            {
                var XAssignment = (WFAssignmentModel)x;
                var YAssignment = (WFAssignmentModel)y;
                DateTime XCompleted = XAssignment.CompletedDate.Value;
                DateTime YCompleted = YAssignment.CompletedDate.Value;

                //if the date is DateTime.MinValue, switch to DateTime.MaxValue above sorting to keep...  
                //...the assignments in the right order; the new dates are thrown away after sorting.
                //this will now sort 'pending' approvals to the top.
                if (XCompleted == DateTime.MinValue)
                {
                    XCompleted = DateTime.MaxValue;
                }
                if (YCompleted == DateTime.MinValue)
                {
                    YCompleted = DateTime.MaxValue;
                }

                if (!XCompleted.Equals(YCompleted))
                {
                    return YCompleted.CompareTo(XCompleted);
                }
                else if (!YAssignment.AssignedDate.Value.Equals(XAssignment.AssignedDate.Value))
                {
                    return YAssignment.AssignedDate.Value.CompareTo(XAssignment.AssignedDate.Value);
                }
                else
                {
                    // Reached only when both dates match, so it returns 0.
                    return YCompleted.CompareTo(XCompleted);
                }
            }
        }
    }
}
