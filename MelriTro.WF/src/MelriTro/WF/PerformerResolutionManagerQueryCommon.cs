/*
 * Resolves workflow performers from a configurable query, whose text and switches come from a
 * key=value argument string parsed once in the constructor. Subclasses supply DoQuery, and every
 * query here goes through DoFilteredQuery after ProcessQueryArgumentSubstitutions has filled the
 * query text from form XML. GetMarkup emits JavaScript that writes hidden Performer_ and
 * Recipient*_ form fields, and GetPerformers reads posted key/value pairs of that shape back into
 * WFPerformerModel entries, which Process stamps with the process ID and stores. When the query
 * finds no one, GetUsers falls back to the pool query and then the base role lookup, while
 * GetMarkup and GetPerformers hand off to PerformerResolutionManagerSelectFromRoleImpl.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using Constant = MelriTro.SharedInfra.Constant;
using SVLogUtility = ZenteVex.SVCore.SVLogUtility;

namespace MelriTro.WF
{
	/// <summary>
	/// Concrete resolvers implement only DoQuery; the parsed settings reach them through the
	/// protected properties below, and the swimlane, pool and performer logic stays shared here.
	/// </summary>
	public abstract class PerformerResolutionManagerQueryCommon : PerformerResolutionManagerCommon, IPerformerResolutionManager
	{
		#region Field Declarations

		private string query;
		private string inlineQuery;
		private string arguments;
		private string poolQuery;
		private string poolArguments;
		private string connectionName;
		private string appName;
		private string libName;
		/// <summary>
		/// Holds the whole parsed argument table, so subclasses can read keys the constructor does
		/// not map to a field.
		/// </summary>
		private Hashtable parsedArguments;
		private readonly Microsoft.Extensions.Logging.ILogger<PerformerResolutionManagerQueryCommon> logger = null;
		/// <summary>
		/// Cleared only when the runat argument is finish, end or last; defaults to true when the
		/// key is absent.
		/// </summary>
		private bool runAtStart = true;
		/// <summary>
		/// Gates both GetMarkup and GetUsers: when false, both return at once with empty results.
		/// </summary>
		private bool display = true;
		/// <summary>
		/// When false, an empty query result in GetMarkup produces no markup instead of delegating
		/// to the select-from-role resolver.
		/// </summary>
		private bool allowSelect = true;
		private bool storedProcedure = false;
		private readonly IPerformerService performerService = null;
		private readonly MelriTro.SharedInfra.IServices.IUserService userService = null;
		private readonly MelriTro.SharedInfra.IServices.IGroupService groupService = null;
		private readonly MelriTro.SharedInfra.FinxContext finxContext = null;
		private readonly MelriTro.SharedInfra.IServices.INewDataItemService newDataItemService = null;
		private Microsoft.Extensions.Logging.ILoggerFactory logFactory = null;
		private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
		#endregion

		#region Abstract Method Matches
		/// <summary>
		/// Every call in this class goes through DoFilteredQuery, so DoQuery never receives
		/// ProcessDataItemType.All from here. It may return null, and each caller checks for null.
		/// </summary>
		public abstract List<MelriTro.SharedInfra.Models.UserModel> DoQuery(Guid theSiteGuid, string theLoginName, Guid theReferenceId, string theQuery, string theArguments, string theFormXml, Constant.ProcessDataItemType ProcessDataItemType, Guid DocumentLibraryId, Guid DocumentId, Guid theWebGuid);
		#endregion

		#region Constructors and Destructors
		public PerformerResolutionManagerQueryCommon(string theArguments, IUserService userService, IPerformerService performerService, Microsoft.Extensions.Logging.ILoggerFactory logFactory, IGroupService groupService, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, MelriTro.SharedInfra.FinxContext finxContext, INewDataItemService newDataItemService)
			: base(groupService, userService, logFactory)
		{
			this.performerService = performerService;
			this.userService = userService;
			this.groupService = groupService;
			this.finxContext = finxContext;
			this.newDataItemService = newDataItemService;
			this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
			// The logger is built from the factory here, and the factory itself is kept because
			// the select-from-role fallbacks need it when they are constructed later.
			this.logger = new Microsoft.Extensions.Logging.Logger<PerformerResolutionManagerQueryCommon>(logFactory);
			this.logFactory = logFactory;
			logger.LogDebug("Entering PerformerResolutionManagerSelectRandomImpl");
			// The raw argument string can carry connection credentials, so it is masked before
			// being logged.
			logger.LogDebug("Arguments: {0}", HidePassword(theArguments));
			// Hashtable lookups on a missing key return null, so each absent option leaves its
			// property null and the casts below never throw for a missing key.
			Hashtable argumentTable = Utils.ParseArguments(theArguments);
			this.parsedArguments = argumentTable;

			Query = (string)argumentTable["query"];
			InlineQuery = (string)argumentTable["inlinequery"];

			PoolQuery = (string)argumentTable["poolquery"];
			PoolArguments = (string)argumentTable["poolarguments"];
			Arguments = (string)argumentTable["arguments"];

			string runAtArgument = (string)argumentTable["runat"];
			ConnectionName = (string)argumentTable["connectionname"];
			AppName = (string)argumentTable["appname"];
			LibraryName = (string)argumentTable["libraryname"];
			// Keywords are compared after lowercasing, so "Finish" and "END" count as well; any
			// other value keeps the default of running at start.
			if (runAtArgument != null)
			{
				runAtArgument = runAtArgument.ToLower();
				if (runAtArgument == "finish" || runAtArgument == "end" || runAtArgument == "last")
				{
					this.runAtStart = false;
				}
			}
			string displayArgument = (string)argumentTable["display"];



			// Only false, off or no, in any case, turn display off; any other value, including an
			// unknown word, leaves it on.
			if (displayArgument != null)
			{
				displayArgument = displayArgument.ToLower();
				if (displayArgument == "false" || displayArgument == "off" || displayArgument == "no")
				{
					this.display = false;
				}
			}

			// Unlike runat and display, this value goes through SVUtility.SafeToString before
			// lowercasing, and the same three keywords disable selection.
			string allowSelectArgument = SVUtility.SafeToString((string)argumentTable["allowselect"]).ToLower();
			if (allowSelectArgument == "false" || allowSelectArgument == "off" || allowSelectArgument == "no")
			{
				allowSelect = false;
			}

			// SVUtility.IsAffirmative decides the stored-procedure flag from the raw text, so no
			// keyword list is needed here.
			storedProcedure = SVUtility.IsAffirmative(SVUtility.SafeToString((string)argumentTable["isstoredprocedure"]));
			logger.LogDebug("Exiting PerformerResolutionManagerSelectRandomImpl");
		}
		#endregion

		#region Methods

		#region External
		protected Hashtable ParsedArguments
		{
			get { return parsedArguments; }
		}

		protected string PoolQuery
		{
			get { return poolQuery; }
			set { poolQuery = value; }
		}

		protected string Arguments
		{
			get { return arguments; }
			set { arguments = value; }
		}

		protected string PoolArguments { get { return poolArguments; } set { poolArguments = value; } }

		protected string Query
		{
			get { return query; }
			set { query = value; }
		}

		protected string AppName { get { return appName; } set { appName = value; } }

		protected string LibraryName { get { return libName; } set { libName = value; } }

		protected string InlineQuery { get { return inlineQuery; } set { inlineQuery = value; } }

		protected bool AllowSelect { get { return allowSelect; } set { allowSelect = value; } }

		protected string ConnectionName { get { return connectionName; } set { connectionName = value; } }
		protected bool IsStoredProcedure { get { return storedProcedure; } set { storedProcedure = value; } }

		/// <summary>
		/// Masks password values before the argument string reaches the debug log. Each call passes
		/// SVLogUtility.SearchAndHidePasswords a delimiter, a key and replacement text, and the
		/// passes cover the password=, Pwd= and Password= spellings in turn.
		/// </summary>
		string HidePassword(string hidePWInMe)
		{
			string PWinMe = hidePWInMe;

			PWinMe = SVLogUtility.SearchAndHidePasswords(PWinMe, "\",\"domain=", "password=", "Password=XXXXXX");
			PWinMe = SVLogUtility.SearchAndHidePasswords(PWinMe, "\",\"domain=\"", "Pwd=", "Pwd=XXXXXX");
			PWinMe = SVLogUtility.SearchAndHidePasswords(PWinMe, "\",\"domain=", "Password=", "Password=XXXXXX");
			PWinMe = SVLogUtility.SearchAndHidePasswords(PWinMe, "\",\"query=", "Pwd=", "Password=XXXXXX");

			return PWinMe;
		}

		private static string EncodeJsString(string value)
		{
			if (string.IsNullOrEmpty(value))
				return string.Empty;
			StringBuilder builder = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (c == '\\' || c == '"' || c == '\'' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
					builder.AppendFormat("\\u{0:x4}", (int)c);
				else
					builder.Append(c);
			}
			return builder.ToString();
		}

		private static string EncodeHtmlAttributeInJs(string value)
		{
			return EncodeJsString(WebUtility.HtmlEncode(value ?? string.Empty));
		}
		#endregion
		#region IPerformerResolutionManager Interface Matches

		/// <summary>
		/// Resolves the performers and stores each with this process's ID as both its current and
		/// original process. It returns true in every case, even when no performer was found.
		/// </summary>
		public bool Process(PerformerResolutionManagerProcessContext theContext)
		{
			logger.LogDebug("Entering");

			List<WFPerformerModel> thePerformers = GetPerformers(theContext);
			foreach (WFPerformerModel thePerformer in thePerformers)
			{
				thePerformer.ProcId = theContext.Process.ID;
				thePerformer.OriginalProcId = theContext.Process.ID;
				performerService.Store(thePerformer);
			}
			logger.LogDebug("Exiting");
			return true;
		}

		#endregion

		#region Swimlane


		/// <summary>
		/// The default type All is narrowed to TaskLibrary before DoQuery runs. When theIncludeSelf
		/// is false, the entry whose UserName equals the login name is removed and the rest is
		/// sorted by UserName; when true, DoQuery's order is kept.
		/// </summary>
		private List<UserModel> DoFilteredQuery(Guid theSiteGuid, string theLoginName, Guid theReferenceId, string theQuery, string theArguments, string theFormXml, bool theIncludeSelf, Guid DocumentLibraryId, Guid DocumentId, Guid theWebGuid, Constant.ProcessDataItemType ProcessDataItemType = ProcessDataItemType.All)
		{
			if (ProcessDataItemType == Constant.ProcessDataItemType.All)
				ProcessDataItemType = Constant.ProcessDataItemType.TaskLibrary;
			List<UserModel> theReturnMe = DoQuery(theSiteGuid, theLoginName, theReferenceId, theQuery, theArguments, theFormXml, ProcessDataItemType, DocumentLibraryId, DocumentId, theWebGuid);

			if (!theIncludeSelf)
			{
				logger.LogDebug( "IncludeSelf is false.  About to search for the current user.");
				logger.LogDebug("Current User: {0}", theLoginName);

				if (theReturnMe != null)
				{
					// With no matching user, SingleOrDefault yields null, and Remove(null) removes
					// nothing unless the list holds a null entry. Two entries with the same login
					// name make SingleOrDefault throw.
					theReturnMe.Remove(theReturnMe.Where(x => x.UserName == theLoginName).SingleOrDefault());
					theReturnMe = theReturnMe.OrderBy(x => x.UserName).ToList();
					logger.LogDebug( "Current User Removed");

				}
			}

			logger.LogDebug("Exiting DoFilteredQuery method ");
			return theReturnMe;
		}

		/// <summary>
		/// Finds active users of the tenant whose user ID, email, user name or "First Last" name
		/// equals the given text, ignoring case. The async service call is run on the thread pool
		/// and blocked on through Result.
		/// </summary>
		public List<UserModel> GetUser(string theLoginName, Guid TenantId)
		{
			logger.LogDebug("Entering");
			logger.LogDebug("Getting the User");
			logger.LogDebug("theLoginName : {0} ", theLoginName);
			string sValueLower = theLoginName.ToString().ToLower();
			Task<ServiceResponse<List<object>>> response = Task.Run(async () =>
			{
				return await this.userService.Get(TenantId, (x => (x.State == UserStates.Active) && (x.UserId.ToString().ToLower() == sValueLower || x.Email.ToLower() == sValueLower || x.UserName.ToLower() == sValueLower || (x.FirstName + " " + x.LastName).ToLower() == sValueLower)));
			});
			var UserList = response.Result;

			if (UserList != null)
			{
				logger.LogDebug("Got the UserList");
			}
			else
			{
				logger.LogInformation( "The theUser returned null.");
				logger.LogDebug("The unknown user is '{0}'.", theLoginName);
			}
			logger.LogDebug("Exiting");
			// A null service response becomes an empty list, so callers never receive null from
			// this method.
			return UserList == null ? new List<UserModel>() : UserList.Result.Cast<UserModel>().ToList();
		}

		/// <summary>
		/// Runs the pool query with the pool arguments. When Process and Assignment are both given,
		/// it then removes users who already act on an assignment with the same InternalTag. An
		/// empty or missing pool query yields an empty list.
		/// </summary>
		public virtual List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext)
		{
			logger.LogDebug( "Entering");
			List<UserModel> theReturnMe = new List<UserModel>();

			if (PoolQuery != null && PoolQuery.Length > 0)
			{
				// Substitution uses the process's data item type, or TaskLibrary when there is no
				// process.
				string theQuery = this.ProcessQueryArgumentSubstitutions(PoolQuery, theContext.ReferenceId, theContext.FormXml, theContext.TeamspaceId, theContext.TenantId, theContext.Process != null ? theContext.Process.ProcessDataItemType : Constant.ProcessDataItemType.TaskLibrary);

				theReturnMe = this.DoFilteredQuery(theContext.TeamspaceId, theContext.CurrentUserName, theContext.ReferenceId, theQuery, PoolArguments, null, theContext.IncludeSelf, theContext.DocumentLibraryId, theContext.DocumentId, theContext.TenantId,ProcessDataItemType.All);
				// Filter current process' actors from list
				if (theReturnMe != null && theReturnMe.Count > 0 && theContext.Process != null && theContext.Assignment != null)
				{
					List<UserModel> userList = theReturnMe;

					theReturnMe = new List<UserModel>();

					WFProcessModel processModel = theContext.Process;
					WFAssignmentModel assignmentModel = theContext.Assignment;
					// Actors counted are those on Completed or InProcess assignments sharing the
					// current assignment's InternalTag. For example, with actor "ann" on a
					// completed sibling assignment, a pool of [ann, bob] becomes [bob].
					List<string> actors = processModel.WFAssignment.Where(o => o.InternalTag == assignmentModel.InternalTag && (o.Status == WFAssignmentState.Completed || o.Status == WFAssignmentState.InProcess)).Select(x => x.Actor).ToList();
					Hashtable alreadyActors = new Hashtable();

					foreach (string a in actors)
					{
						alreadyActors[a] = true;
					}

					foreach (UserModel u in userList)
					{
						// Null users are dropped, and users with a null UserName are always kept
						// because they cannot be matched against actors. The Hashtable comparison
						// is case-sensitive.
						if (u != null && (u.UserName == null || alreadyActors[u.UserName] == null))
							theReturnMe.Add(u);
					}
				}
			}
			else
			{
				logger.LogInformation( "A pool query was requested but no pool query was specified.");
			}

			logger.LogInformation( "Entering");

			 // returning from here
			return theReturnMe;
		}

		/// <summary>
		/// Produces JavaScript statements that append to a client-side html variable and a users
		/// array, or an empty string when display is off. A non-empty query result is rendered
		/// here. An empty result either delegates to the select-from-role resolver or, when
		/// allowselect is false, yields an empty string. Exceptions are logged and rethrown.
		/// </summary>
		public virtual String GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
		{
			logger.LogDebug( "Entering");
			logger.LogDebug("Current Swimlane: {0}", theContext.CurrentSwimLane);
			logger.LogDebug( "Control Swimlane: {0}", theContext.ControlSwimLane);

			String theReturnMe = String.Empty;

			if (display)
			{
				logger.LogInformation( "BRANCH: 'display' is set to 'on'.  No swim lane markup returned.");

				WFPerformerDefModel thePerformer = theContext.PerformerDefModel;
				Hashtable userIdTable = new Hashtable();
				WFProcDefModel theProcessDef = theContext.ProcDefModel;
				Guid theSiteId = theContext.TeamspaceId;
				Guid theWebId = theContext.TenantId;
				Hashtable theOptions = theContext.Options;
				string theCurrentUserName = theContext.CurrentUserName;
				StringWriter markupStringWriter = new StringWriter();
				SVTransactionContext theTransactionContext = theContext.SVTransactionContext;

				try
				{
					bool processed = false;
					// A missing IncludeSelf option counts as "true", so the current user stays in
					// the list unless the option says otherwise.
					string theIncludeSelfString = theOptions["IncludeSelf"] != null ? theOptions["IncludeSelf"].ToString() : "true";
					bool theIncludeSelf = SVUtility.IsAffirmative(theIncludeSelfString);

					string theQuery = this.ProcessQueryArgumentSubstitutions(Query, theContext.ReferenceId, theContext.FormXml, theSiteId, theWebId, theContext.ProcessDataItemType);

					List<UserModel> userList = DoFilteredQuery(theSiteId, theCurrentUserName, theContext.ReferenceId, theQuery, Arguments, null, theIncludeSelf, theContext.DocumentLibraryId, theContext.DocumentId, theWebId, ProcessDataItemType.All);

					
					if (userList.Any())
					{
						logger.LogInformation( "DoQuery returned a non-empty list.  About to process the users.");

						string theUniqueIdentifier = thePerformer.GetUniqueIdentifier();

						// The hidden Performer_ field carries the performer name; GetPerformers
						// looks for a key of this shape to decide that posted recipient fields
						// exist.
						markupStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" name=\\\"Performer_" + theUniqueIdentifier.ToString() + "_" + theProcessDef.ID.ToString() + "\\\" value=\\\"" + EncodeHtmlAttributeInJs(thePerformer.Name) + "\\\">\";");
						markupStringWriter.WriteLine("var users = new Array();");

						foreach (UserModel theUser in userList)
						{
							markupStringWriter.WriteLine("var user = new Object();");
							// The user's id in the script is derived from the login name, and the
							// same value forms the middle part of every Recipient*_ field name
							// below.
							string theUuid = GetLoginNameHash(theUser.UserName);
							markupStringWriter.WriteLine("user.id = \"" + theUuid + "\";");
							markupStringWriter.WriteLine("user.name = \"" + EncodeJsString(theUser.DisplayName) + "\";");
							markupStringWriter.WriteLine("users.push(user);");

							string theFieldName = "RecipientFullName_" + theUuid + "_" + theUniqueIdentifier + "_" + theProcessDef.ID.ToString();
							// userIdTable stops a second user with the same id from emitting
							// duplicate hidden fields, while that user is still pushed into the
							// users array.
							if (!userIdTable.Contains(theFieldName))
							{
								userIdTable.Add(theFieldName, null);

								markupStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theFieldName + "\\\" name=\\\"" + theFieldName + "\\\" value=\\\"" + EncodeHtmlAttributeInJs(theUser.DisplayName) + "\\\">\";");

								theFieldName = "RecipientLoginName_" + theUuid + "_" + theUniqueIdentifier + "_" + theProcessDef.ID.ToString();
								markupStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theFieldName + "\\\" name=\\\"" + theFieldName + "\\\" value=\\\"" + EncodeHtmlAttributeInJs(theUser.UserName) + "\\\">\";");

								theFieldName = "RecipientEmail_" + theUuid + "_" + theUniqueIdentifier + "_" + theProcessDef.ID.ToString();
								markupStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theFieldName + "\\\" name=\\\"" + theFieldName + "\\\" value=\\\"" + EncodeHtmlAttributeInJs(theUser.Email) + "\\\">\";");
							}

							if (!display)
							{
								theFieldName = "RecipientId_" + theUniqueIdentifier.ToString() + "_" + theProcessDef.ID.ToString();
								markupStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theFieldName + "\\\" name=\\\"" + theFieldName + "\\\" value=\\\"" + theUuid + "\\\">\";");
							}
							// A PersonFromRole performer renders only the first user, because the
							// loop stops after that user's fields.
							if (thePerformer.Type == WFPerformerType.PersonFromRole)
							{
								break;
							}
						}

						// This block lays out a table row with the performer name and description,
						// then calls SVCreateGroup with the RecipientId_ field name, so the
						// selection is posted under that name.
						if (display)
						{
							markupStringWriter.WriteLine(@"
								html += ""<tr>"";
								html += ""<td class=\""ms-authoringcontrols\"" style=\""width: 20%\"" align=\""right\"">"";");
							markupStringWriter.WriteLine(@"
								html += ""<table cellspacing=\""5\"" height=\""100%\""><tr><td align=\""center\"" class=\""sv-swimlane-name\"">"";");
							markupStringWriter.WriteLine( "html += \"" + EncodeHtmlAttributeInJs(thePerformer.Name) + "\";");
							markupStringWriter.WriteLine(@"html += ""</td></tr><tr><td class=\""sv-swimlane-description\"">"";");
							markupStringWriter.WriteLine( "html += \"" + EncodeHtmlAttributeInJs(thePerformer.Description) + "\";");
							markupStringWriter.WriteLine(@"html += ""</td></tr></table>"";");
							markupStringWriter.WriteLine(@"
								html += ""</td>"";
								html += ""<td class=\""ms-authoringcontrols\"" style=\""width: 80%\"">"";");
							markupStringWriter.Write("html += ");
							markupStringWriter.WriteLine("SVCreateGroup(users, \"RecipientId_" + theUniqueIdentifier.ToString() + "_" + theProcessDef.ID.ToString() + "\");");
							markupStringWriter.WriteLine(@"
								html += ""</td>"";
								html += ""</tr>"";");
							// The markup is taken from the writer only here, after the closing row
							// tags are written.
							theReturnMe = markupStringWriter.ToString();
						}

						processed = true;
					}
					else
					{
						logger.LogInformation( "About to query for the pool, and then passing to the list Performer Resolution Manager.");

						logger.LogInformation( "About to create the SVConfigurationContext.");
					}

					if (!processed)
					{
						if (AllowSelect)
						{
							logger.LogInformation( "DoQuery returned an empty list, so delegating to the select from role implementation.");

							// The fallback resolver is built without an argument string and
							// renders its own markup for the same context.
							PerformerResolutionManagerSelectFromRoleImpl psfr = new PerformerResolutionManagerSelectFromRoleImpl(null, performerService, userService, groupService, logFactory, configurationFactoryDefaultImpl);
							theReturnMe = psfr.GetMarkup(theContext);
						}
						else
						{
							logger.LogInformation( "DoQuery returned an empty list, and 'allowselect' is false, so nothing will be displayed.");
						}
					}
				}
				catch (Exception ex)
				{
					logger.LogError( "Exception thrown: {0}", ex);
					throw;
				}
			}
			else
			{
				logger.LogInformation( "BRANCH: 'display' is set to 'off'.  No swim lane markup returned.");
			}

			logger.LogDebug( "Exiting");

			return theReturnMe;
		}


		#endregion

		/// <summary>
		/// Fills argument placeholders in a query. Supplied form XML is used directly. With no form
		/// XML but a non-empty reference ID, the form XML is loaded only when the data item type
		/// maps by name to LibraryType.TaskLibrary. In every other case, including an empty query,
		/// the text is returned unchanged.
		/// </summary>
		string ProcessQueryArgumentSubstitutions(String processQuery, Guid referenceId, String theFormXml, Guid theSiteId, Guid theWebId, Constant.ProcessDataItemType processDataItemType)
		{
			string theReferenceIdString = referenceId.ToString();
			MelriTro.SharedInfra.Constant.LibraryType type = MelriTro.SharedInfra.Constant.LibraryType.TaskLibrary;

			logger.LogDebug( "Entering");
			logger.LogDebug( "Query: {0}", processQuery);
			logger.LogDebug( "Reference ID: {0}", theReferenceIdString);
			logger.LogDebug( "Form XML: {0}", theFormXml);
			logger.LogDebug( "Site Guid: {0}", theSiteId);
			logger.LogDebug( "Web Guid: {0}", theWebId);
			if (theFormXml != null)
				logger.LogDebug( "Form XML Length: {0}", theFormXml.Length);

			if (!string.IsNullOrEmpty(processQuery))
			{
				if (theFormXml != null)
				{
					processQuery = ProcessArgumentSubstitutions(processQuery, finxContext, theReferenceIdString, theFormXml, true, false, this.userService);
				}
				else if (referenceId != Guid.Empty)
				{
					// The enums are matched by member name. On a failed parse, type holds the
					// enum's zero value instead of the TaskLibrary initializer, so the load below
					// is skipped unless that value is TaskLibrary.
					Enum.TryParse(processDataItemType.ToString(), out type);
					
					if (type == MelriTro.SharedInfra.Constant.LibraryType.TaskLibrary)
					{
						theFormXml = SVCoreUtility.GetFormXml(referenceId, this.newDataItemService);
						processQuery = ProcessArgumentSubstitutions(processQuery, finxContext, theReferenceIdString, theFormXml, true, false, this.userService);

					}
					
				}

			}

			logger.LogDebug( "Exiting");

			return processQuery;
		}

		/// <summary>
		/// Returns the users for the swimlane together with the source that produced them, tried in
		/// order: the main query (Resolved), the pool query (Pool), then the base class role lookup
		/// (RoleTable). With display off, the result is Resolved with an empty list.
		/// </summary>
		public override async Task<ParticipantResolverResult> GetUsers(PerformerResolutionManagerGetMarkupContext theContext)
		{
			logger.LogDebug( "Entering");
			logger.LogDebug( "Current Swimlane: {0}", theContext.CurrentSwimLane);
			logger.LogDebug( "Control Swimlane: {0}", theContext.ControlSwimLane);
			// Assume handled until proven otherwise
			List<UserModel> userList = new List<UserModel>();
			ParticipantResolverResultType resultType = ParticipantResolverResultType.Resolved;

			if (display)
			{
				logger.LogInformation( "BRANCH: 'display' is set to 'on'.  No swim lane markup returned.");

				WFPerformerDefModel thePerformer = theContext.PerformerDefModel;
				Hashtable userIdTable = new Hashtable();
				WFProcDefModel theProcessDef = theContext.ProcDefModel;
				Guid theSiteId = theContext.TeamspaceId;
				Guid theWebId = theContext.TenantId;
				Hashtable theOptions = theContext.Options;
				string theCurrentUserName = theContext.CurrentUserName;
				StringWriter markupStringWriter = new StringWriter();
				SVTransactionContext theTransactionContext = theContext.SVTransactionContext;
				bool theIncludeSelf = false;

				try
				{
					bool processed = false;
					string theIncludeSelfString = theOptions["IncludeSelf"] != null ? theOptions["IncludeSelf"].ToString() : "true";
					theIncludeSelf = SVUtility.IsAffirmative(theIncludeSelfString);

					string theQuery = this.ProcessQueryArgumentSubstitutions(Query, theContext.ReferenceId, theContext.FormXml, theSiteId, theWebId, theContext.ProcessDataItemType);

					userList = DoFilteredQuery(theSiteId, theCurrentUserName, theContext.ReferenceId, theQuery, Arguments, null, theIncludeSelf, theContext.DocumentLibraryId, theContext.DocumentId, theWebId, ProcessDataItemType.All);

					await Task.Run(() =>
					{
					});
				}
				catch (Exception ex)
				{
					logger.LogError( "Exception thrown: {0}", ex);
					throw;
				}

				if (userList != null && userList.Count > 0)
				{
					// PersonFromRole keeps only the first query result; pool and role results are
					// not trimmed this way.
					if (thePerformer.Type == WFPerformerType.PersonFromRole && userList.Count > 1)
					{
						userList.RemoveRange(1, userList.Count - 1);
					}
				}
				else
				{
					// The pool context reuses the IncludeSelf value read above, so pool filtering
					// matches the main query's treatment of the current user.
					PerformerResolutionManagerGetPoolContext poolContext = new PerformerResolutionManagerGetPoolContext(theContext.ProcessModel, theContext.AssignmentModel, new List<WFPerformerDefModel> { thePerformer }, theContext.ReferenceId, theContext.FormXml, theContext.TeamspaceId, theContext.TenantId, theContext.CurrentUserName, theIncludeSelf, theContext.PerformerDefModel, theContext.ActivityDefModel);
					userList = GetPool(poolContext);
					if (userList != null && userList.Count > 0)
					{
						resultType = ParticipantResolverResultType.Pool;
					}
				}

				if (userList == null || userList.Count == 0)
				{
					// Reached when both queries come back null or empty; the base resolver's list
					// replaces the empty one.
					ParticipantResolverResult users = await base.GetUsers(theContext);
					userList = users.Users;
					resultType = ParticipantResolverResultType.RoleTable;
				}
			}
			else
			{
				logger.LogInformation( "BRANCH: 'display' is set to 'off'.  No swim lane markup returned.");
			}

			logger.LogDebug( "Exiting");
			return new ParticipantResolverResult { ResultType = resultType, Users = userList };
		}

		/// <summary>
		/// Builds performer records from one of two sources. When posted key/value pairs exist, it
		/// reads back the hidden fields written by the swimlane markup. Otherwise, when a process
		/// exists, it runs the main query directly. With neither, it returns an empty list.
		/// </summary>
		public override List<WFPerformerModel> GetPerformers(PerformerResolutionManagerProcessContext theContext)
		{
			logger.LogDebug( "Entering");
			List<WFPerformerModel> theReturnMe = new List<WFPerformerModel>();

			logger.LogInformation( "Processing because run at start and beginning are the same.");
			bool processed = false;
			if (theContext.KeyValuePairCollection != null && theContext.KeyValuePairCollection.GetKeys() != null && theContext.KeyValuePairCollection.GetKeys().Length > 0)
			{
				WFProcessModel theProcessModel = theContext.Process;
				WFProcDefModel theProcDefModel = theContext.ProcDefModel;

				// Without a ProcDefModel in the context, the process's definition is used, so
				// Process must be set in that case.
				if (theProcDefModel == null)
					theProcDefModel = theProcessModel.WFProcDefModel;

				Guid processDefId = theProcDefModel.ID;
				WFPerformerDefModel performerDefModel = theContext.PerformerDefModel;
				string performerDefId = performerDefModel.ID.ToString();

				// Field names pair the performer definition ID with the process definition ID, for
				// example Performer_<performerDefId>_<procDefId>. Each posted RecipientId_ value
				// is then used as the id inside the matching RecipientFullName_,
				// RecipientLoginName_ and RecipientEmail_ keys.
				string thePerformer = theContext.KeyValuePairCollection.GetValue("Performer_" + performerDefId.ToString() + "_" + theProcDefModel.ID.ToString());
				if (thePerformer != null && thePerformer.Length > 0)
				{
					logger.LogInformation( "Performer is non-null.");
					string[] theValues = theContext.KeyValuePairCollection.GetValues("RecipientId_" + performerDefId.ToString() + "_" + processDefId.ToString());

					if (theValues != null && theValues.Length > 0)
					{
						logger.LogInformation( "Values is non-null.");
						foreach (string theSecondValue in theValues)
						{
							string theUuid = theSecondValue;

							if (theUuid.Length > 0)
							{
								string theFullName = null;
								string theLoginName = null;
								string theEmail = null;
								string[] theFullNames = theContext.KeyValuePairCollection.GetValues("RecipientFullName_" + theUuid.ToString() + "_" + performerDefId + "_" + processDefId.ToString());
								if (theFullNames != null && theFullNames.Length > 0)
								{
									// Only the first posted value of each recipient field is used.
									theFullName = theFullNames[0];
								}
								string[] theLoginNames = theContext.KeyValuePairCollection.GetValues("RecipientLoginName_" + theUuid.ToString() + "_" + performerDefId + "_" + processDefId.ToString());
								if (theLoginNames != null && theLoginNames.Length > 0)
								{
									theLoginName = theLoginNames[0];
								}
								string[] theEmails = theContext.KeyValuePairCollection.GetValues("RecipientEmail_" + theUuid.ToString() + "_" + performerDefId + "_" + processDefId.ToString());
								if (theEmails != null && theEmails.Length > 0)
								{
									theEmail = theEmails[0];
								}

								// A recipient without a login name is skipped; a missing full name
								// or email is passed through SVUtility.SafeToString before the
								// record is built.
								if (theLoginName != null && theLoginName.Length > 0)
								{
									theFullName = SVUtility.SafeToString(theFullName);
									theEmail = SVUtility.SafeToString(theEmail);

									logger.LogInformation( "About to store the actor.");
									Guid theProcessId = Guid.Empty;
									if (theProcessModel != null)
									{
										theProcessId = theProcessModel.ID;
									}
									// The posted id must be a GUID string, since Guid.Parse throws
									// on any other text. With no process in the context, the
									// record gets an empty process ID.
									WFPerformerModel performer = new WFPerformerModel(theProcessId, thePerformer, theLoginName, Guid.Parse(theUuid), theEmail, theFullName, theLoginName);
									performer.ID = Guid.NewGuid();
									theReturnMe.Add(performer);
								}
							}
						}
					}
				}
			}
			else if (theContext.Process != null)
			{
				Hashtable options = theContext.Options;
				string theIncludeSelfString = options["IncludeSelf"] != null ? options["IncludeSelf"].ToString() : "true";
				bool theIncludeSelf = SVUtility.IsAffirmative(theIncludeSelfString);
				string thePerformerName = theContext.PerformerDefModel.Name;

				// This path passes the unsubstituted Query together with the context's form XML,
				// and it uses the process's library ID as both the reference ID and the document
				// library ID.
				List<UserModel> userList = DoFilteredQuery(theContext.TeamspaceId, theContext.CurrentUserName, theContext.Process.SolutionId_LibraryId, Query, Arguments, theContext.FormXml, theIncludeSelf, theContext.Process.SolutionId_LibraryId, theContext.Process.DataFileId, theContext.TenantId, theContext.Process.ProcessDataItemType);
				if (userList != null && userList.Count > 0)
				{
					logger.LogDebug( "Filtered query returned non-null.");

					foreach (UserModel theUser in userList)
					{
						Guid theUserId = theUser.UserId;
						string theUserName = theUser.DisplayName;
						string theLoginName = theUser.UserName;
						string theEmail = theUser.Email;
						WFProcessModel theProcess = theContext.Process;

						logger.LogDebug( "User ID: {0}", theUserId);
						logger.LogDebug( "Full Name: {0}", theUserName);
						logger.LogDebug( "Login Name: {0}", theLoginName);
						logger.LogDebug( "Email: {0}", theEmail);

						logger.LogDebug( "About to store the Performer.");
						// The performer definition's name is used for every record, and each
						// record gets a fresh ID.
						WFPerformerModel performer = new WFPerformerModel(theProcess.ID, thePerformerName, theLoginName, theUser.UserId, theEmail, theUserName, theLoginName);
						performer.ID = Guid.NewGuid();
						theReturnMe.Add(performer);

						logger.LogDebug( "Stored the performer.");
					}
				}
				else
				{
					logger.LogDebug( "DoQuery returned an empty list, so delegating to the select from role implementation.");

					PerformerResolutionManagerSelectFromRoleImpl psfr = new PerformerResolutionManagerSelectFromRoleImpl(null, performerService, userService, groupService, logFactory, configurationFactoryDefaultImpl);
					// The fallback stores its own results through its Process call, so this method
					// still returns an empty list on this path.
					psfr.Process(theContext);
				}
			}

			return theReturnMe;

			#endregion
		}
	}
}
