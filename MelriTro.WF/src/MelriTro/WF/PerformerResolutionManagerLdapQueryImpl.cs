/*
 * Resolves workflow performers by reading a directory attribute (by default "manager") from a
 * user's LDAP entry and matching each returned value to a member of the performer's role group in
 * the teamspace. The constructor turns the argument string into settings and swaps the user name,
 * password and domain for tenant configuration values where those exist. GetUsers and GetMarkup
 * both search on the current or configured user, run DoLdapQuery, and pass each value to GetUser,
 * which turns a distinguished name into a domain-qualified login through a second search.
 * GetMarkup writes client script that posts Performer_ and Recipient*_ fields keyed by performer
 * and process-definition IDs. GetPerformers reads those same keys back, or resolves the current
 * user when nothing was posted, and Process stores the result or hands off to the select-from-role
 * resolver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;

namespace MelriTro.WF
{
	/// <summary>
	/// Falls back to the base class's GetUsers when the directory yields no role member, and uses
	/// its GetLoginNameHash to build client-side recipient IDs.
	/// </summary>
	public class PerformerResolutionManagerLdapQueryImpl : PerformerResolutionManagerCommon, IPerformerResolutionManager
	{
		/// <summary>
		/// Settings read from the argument string in the constructor; a missing key leaves the
		/// field null unless the constructor gives it a default.
		/// </summary>
		string path;
		string userNameAttribute;
		string column;
		string attribute;
		string query;
		string domain;
		string listId;
		/// <summary>
		/// Kept as text and tested with SVUtility.IsAffirmative. When affirmative, the context's
		/// current user is searched instead of the configured username.
		/// </summary>
		string useCurrentUser;
		string username;
		string password;
		string userDomain;
		/// <summary>
		/// True renders a visible row with a group control; false writes a hidden RecipientId_
		/// field per resolved user instead.
		/// </summary>
		bool display = true;
		bool allowSelect = true;
		int itemId;

		private readonly ILogger<PerformerResolutionManagerCommon> logger = null;
		private readonly IPerformerService performerService = null;
		private readonly IUserService userService = null;
		private readonly IGroupService groupService = null;
		private readonly  ILoggerFactory loggerFactory = null;
		private ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
		protected Unity.IUnityContainer Container;

        /// <summary>
        /// Argument keys are looked up in lower case (path, usernameattribute, poolquery,
        /// userdomain, usecurrentuser, username, password, domain, display, allowselect).
        /// Construction throws when no domain is left after configuration lookup.
        /// </summary>
        public PerformerResolutionManagerLdapQueryImpl(IUserService userService, IGroupService groupService, ILoggerFactory logFactory, string theArguments,
            IPerformerService performerService, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, FinxContext theConfigurationContext, GlobalConfigurationFactory globalConfigurationFactory) 
            : base(groupService, userService, logFactory)
		{
			this.performerService = performerService;
			this.userService = userService;
			this.groupService = groupService;
			this.loggerFactory = logFactory;
			this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
			logger = new Microsoft.Extensions.Logging.Logger<PerformerResolutionManagerCommon>(logFactory);
			Hashtable theArgumentsTable = Utils.ParseArguments(theArguments);
			path = (string)theArgumentsTable["path"];
			userNameAttribute = (string)theArgumentsTable["usernameattribute"];
			column = (string)theArgumentsTable["column"];
			attribute = (string)theArgumentsTable["attribute"];
			query = (string)theArgumentsTable["poolquery"];
			userDomain = (string)theArgumentsTable["userdomain"];
			useCurrentUser = (string)theArgumentsTable["usecurrentuser"];
			username = (string)theArgumentsTable["username"];
			password = (string)theArgumentsTable["password"];
			domain = (string)theArgumentsTable["domain"];
			// Tenant-wide configuration, used here only to translate the three credential settings
			// below.
			IGlobalConfiguration globalConfigurationDefaultImpl = globalConfigurationFactory.GetGlobalConfiguration(theConfigurationContext.TenantId.Value);
			string sValue = null;
			// Each of username, password and domain is first treated as a key into the tenant
			// configuration. A non-empty value found there replaces the argument; otherwise the
			// literal argument is kept. For example, username "svcKey" with no configured value
			// stays "svcKey".
			if (username != null && username.Length > 0)
			{
				sValue = globalConfigurationDefaultImpl.GetPValue(username);
				if (sValue != null && sValue.Length > 0)
				{
					username = sValue;
				}
			}
			if (password != null && password.Length > 0)
			{
				sValue = globalConfigurationDefaultImpl.GetPValue(password);
				if (sValue != null && sValue.Length > 0)
				{
					password = sValue;
				}
			}
			if (domain != null && domain.Length > 0)
			{
				sValue = globalConfigurationDefaultImpl.GetPValue(domain);
				if (sValue != null && sValue.Length > 0)
				{
					domain = sValue;
				}
			}
			// Only changes the default when the key is present, so an absent display keeps the
			// visible row.
			if (theArgumentsTable["display"] != null)
			{
				display = SVUtility.IsAffirmative((string)theArgumentsTable["display"]);
			}			
			if (userNameAttribute == null || userNameAttribute.Length == 0)
			{
				// Note: For Active Directory it must be pre-Windows 2000 Login Name sAMAccountName
				userNameAttribute = "sAMAccountName";
			}                                          
			if (useCurrentUser == null || useCurrentUser.Length == 0) {
				useCurrentUser = "no";
			}
			// With no attribute given, the user's manager entry is what gets resolved.
			if (attribute == null || attribute.Length == 0)
			{
				attribute = "manager";
			}
			// The check runs after configuration lookup, so a domain key that maps to an empty
			// value still counts only if the literal argument is non-empty. A missing domain
			// raises a plain Exception with no message.
			if (domain == null || domain.Length == 0)
			{
				throw new Exception();
			}

            // Only "false", "off" or "no", in any letter case, turn selection off. Any other value
            // keeps the fallback to select-from-role markup.
            string uatooVal = SVUtility.SafeToString((string)theArgumentsTable["allowselect"]).ToLower();
            if (uatooVal == "false" || uatooVal == "off" || uatooVal == "no")
            {
                allowSelect = false;
            }
        }


		protected async Task<UserModel> GetUser(string theLoginName, string roleId, Guid teamspaceId)
		{
			UserModel theUser = null;
			// A value containing "=" is treated as a DN. A second directory search reads
			// userNameAttribute for its first RDN, and the first value found is qualified with a
			// domain. For example, "CN=a,OU=b" searches "(CN=a)", and a result "x" becomes "D\x"
			// when userDomain is "D".
			if (theLoginName.IndexOf("=") != -1) {
				// This is a distinguished name and we must get the CN and get the SAM
				String theCN = GetFirstRdnFilter(theLoginName);
				String[] theResults = DoLdapQuery(theCN, userNameAttribute);
				if (theResults != null && theResults.Length > 0) {
					if (userDomain != null && userDomain.Length > 0) {
						theLoginName = userDomain + "\\" + theResults[0];
					} else {
						theLoginName = domain + "\\" + theResults[0];
					}
				} else {
					// No directory match means no login name, so the method returns null without
					// loading the group.
					theLoginName = null;
				}
			}
			if (theLoginName != null && theLoginName.Length > 0) {
				// The role's members are fetched from the group service on every call, so each
				// resolved value costs one group lookup.
				List<UserModel> theUsers = await GetUsers(roleId, teamspaceId);
				// Login names are compared to UserName ignoring case. Values containing "@" are
				// compared to Email instead.
				if (theLoginName.IndexOf("\\") != -1) {
					// DOMAIN\User
					theUser = theUsers.Find(
						delegate (UserModel UserModel)
						{
							return UserModel.UserName.Equals(theLoginName, 
								StringComparison.OrdinalIgnoreCase);
						}
						);
				} else if (theLoginName.IndexOf("@") != -1) {
					// Must be an email address
					theUser = theUsers.Find(
						delegate (UserModel UserModel)
						{
							return UserModel.Email.Equals(theLoginName,  
								StringComparison.OrdinalIgnoreCase);
						}
						);
				} else {
					// No domain part, but we need the domain part, add it
					if (userDomain != null && userDomain.Length > 0) {
						theLoginName = userDomain + "\\" + theLoginName;
					} else {
						theLoginName = domain + "\\" + theLoginName;
					}
					theUser = theUsers.Find(
						delegate (UserModel UserModel)
						{
							return UserModel.UserName.Equals(theLoginName, 
								StringComparison.OrdinalIgnoreCase);
						}
						);
				}
			}
			return theUser;
		}

		/// <summary>
		/// Binds with explicit credentials only when username is non-empty and password is
		/// non-null. Otherwise the DirectoryEntry binds with the running process's own security
		/// context. The entry is disposed once the search returns.
		/// </summary>
		private String[] DoLdapQuery(string theFilter, string theAttribute) {
			String[] theResults = new String[0];
			if (username != null && username.Length > 0 && password != null) {
				using (DirectoryEntry directoryEntry = new DirectoryEntry(path, 
					username, password)) {
					theResults = DoSearch(directoryEntry, theFilter, theAttribute);
				}
			} else {
				using (DirectoryEntry directoryEntry = new DirectoryEntry(path)) {
					theResults = DoSearch(directoryEntry, theFilter, theAttribute);
				}
			}
			return theResults;
		}

		/// <summary>
		/// Returns every value of theAttribute across all matching entries, as strings, so a
		/// multi-valued attribute yields several elements. The result is an empty array, not null,
		/// when nothing matches.
		/// </summary>
		private String[] DoSearch(DirectoryEntry de, string theFilter, string theAttribute) {
			String[] theResults = new String[0];
			using (DirectorySearcher theSearcher = new DirectorySearcher(de)) {
				theSearcher.PageSize = 1;
				theSearcher.Filter = theFilter;
				// Only the requested attribute is loaded, which keeps each result small.
				theSearcher.PropertiesToLoad.Add(theAttribute);
				// Doing a FindOne causes issues with OpenLDAP where memory isn't released
				using (SearchResultCollection theSearchResultCollection = theSearcher.FindAll()) {
					ArrayList theArrayList = new ArrayList();
					foreach (SearchResult sr in theSearchResultCollection) {
						if (sr.Properties[theAttribute] != null && sr.Properties[theAttribute].Count > 0) {
							for (int i = 0; i < sr.Properties[theAttribute].Count; i++) {
								theArrayList.Add(sr.Properties[theAttribute][i].ToString());
							}
						}
						// Rebuilt from everything gathered so far after each entry, so after the
						// loop it holds all collected values.
						theResults = (string[])theArrayList.ToArray(typeof(string));
					}
				}
			}
			return theResults;
		}

		/// <summary>
		/// Builds an equality filter from the first RDN of a DN. The attribute type is the text
		/// before the first "=". The value runs to the first unescaped comma, and a backslash makes
		/// the next character literal. Tracing "CN=a\,b,OU=c": 'a' is added, "\," adds ',', 'b' is
		/// added, then the bare comma stops, giving "(CN=a,b)".
		/// </summary>
		private static string GetFirstRdnFilter(string theDn) {
			int theEquals = theDn.IndexOf("=");
			StringBuilder theValue = new StringBuilder();
			for (int i = theEquals + 1; i < theDn.Length && theDn[i] != ','; i++) {
				if (theDn[i] == '\\' && i + 1 < theDn.Length) {
					i++;
				}
				theValue.Append(theDn[i]);
			}
			return "(" + theDn.Substring(0, theEquals) + "=" + EscapeLdapFilterValue(theValue.ToString()) + ")";
		}

		/// <summary>
		/// Hex-escapes the five characters that carry meaning in an LDAP filter value (backslash,
		/// asterisk, both parentheses and NUL) and leaves all others unchanged. For example, "a*b"
		/// becomes "a\2ab". This keeps user-supplied names from altering the filter's structure.
		/// </summary>
		private static string EscapeLdapFilterValue(string theValue) {
			StringBuilder theBuilder = new StringBuilder();
			foreach (char theChar in theValue) {
				switch (theChar) {
					case '\\': theBuilder.Append("\\5c"); break;
					case '*': theBuilder.Append("\\2a"); break;
					case '(': theBuilder.Append("\\28"); break;
					case ')': theBuilder.Append("\\29"); break;
					case '\0': theBuilder.Append("\\00"); break;
					default: theBuilder.Append(theChar); break;
				}
			}
			return theBuilder.ToString();
		}

		/// <summary>
		/// Returns resolved users with type Users. When the directory gives no role member, it
		/// returns the base class's users marked MismatchedTeamspace. A null user name skips the
		/// search entirely and returns an empty Users result.
		/// </summary>
		public override async Task<ParticipantResolverResult> GetUsers(PerformerResolutionManagerGetMarkupContext theContext)
		{
			WFPerformerDefModel thePerformer = theContext.PerformerDefModel;
			bool isTeam = (thePerformer.Type == WFPerformerType.TeamFromRole);
			string theCurrentUserName = theContext.CurrentUserName;
            ParticipantResolverResultType resultType = ParticipantResolverResultType.Users;
            List<UserModel> ldapUsers = new List<UserModel>();
			try {
				String theUserName;
				if (SVUtility.IsAffirmative(useCurrentUser)) {
					theUserName = theCurrentUserName;
				} else {
					theUserName = username;
				}
				ArrayList thePairs = new ArrayList();
				if (theUserName != null) {
					// Strips any DOMAIN\ prefix, since the directory attribute holds only the
					// account part, e.g. "D\jo" becomes "jo".
					int theIndex = theUserName.IndexOf("\\");
					if (theIndex != -1) {
						theUserName = theUserName.Substring(theIndex + 1);
					}
					string theFilter = string.Empty;
					// A configured poolquery is used verbatim and replaces the user-based filter,
					// so the user name plays no part in the search then.
					if (string.IsNullOrEmpty(query))
						 theFilter = "(&(objectCategory=User)(" + userNameAttribute + "=" + EscapeLdapFilterValue(theUserName) + "))";
					else
						theFilter = query;
					String[] theResults = DoLdapQuery(theFilter, attribute);
					if (theResults != null) {
						for (int i = 0; i < theResults.Length; i++) {
							String theManager = theResults[i];
							if (theManager != null) {
								UserModel user = await GetUser(theManager, theContext.PerformerDefModel.RoleID, 
									theContext.TeamspaceId);
								if (user != null) {
									ldapUsers.Add(user);
									// A single performer needs one user, so the loop stops at the
									// first value that resolves. A team keeps every value that
									// resolves.
									if (!isTeam) {
										break;
									}
								}
							}
						}
					}
					// Only reached after a search ran; the base fallback then supplies the users.
					if (ldapUsers.Count == 0)
					{
						ldapUsers = (await base.GetUsers(theContext)).Users;
						//  Change to fly through an empty team.
						resultType = ParticipantResolverResultType.MismatchedTeamspace;
					}
				}
			} catch (Exception) {
				throw;
			}
			return new ParticipantResolverResult() { Users = ldapUsers, ResultType = resultType };
		}

		/// <summary>
		/// Loads members of the group named by roleId in the teamspace and copies their fields into
		/// UserModel. The ServiceResponse's Result is used directly.
		/// </summary>
		public async Task<List<UserModel>> GetUsers(string roleId, Guid teamspaceId)
		{
			ServiceResponse<List<UsersForPermission>> usersServiceResponse = await groupService.GetUserInGroupByNameAndTeamspace(roleId, teamspaceId);
			return usersServiceResponse.Result.Select(u => new UserModel
			{
				FirstName = u.FirstName,
				DisplayName = u.DisplayName,
				Email = u.Email,
				UserId = u.UserId,
				LastName = u.LastName,
				UserName = u.UserName
			}).ToList();
		}


		/// <summary>
		/// Builds client-side script for the performer row, or returns null when no user resolves
		/// and allowSelect is false. The search always uses the user-based filter, even when
		/// poolquery is set. GetUser is waited on synchronously through Result.
		/// </summary>
		public string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
		{
			WFPerformerDefModel thePerformer = theContext.PerformerDefModel;
			bool isTeam = (thePerformer.Type == WFPerformerType.TeamFromRole);
			System.Collections.Hashtable theUserIdTable = theContext.UserIdTable;
			WFProcDefModel theProcDef = theContext.ProcDefModel;
			Guid theTeamspaceId = theContext.TeamspaceId;
			Guid tenantId = theContext.TenantId;
			Hashtable theOptions = theContext.Options;
			string theCurrentUserName = theContext.CurrentUserName;
			StringWriter theStringWriter = new StringWriter();
			string theMarkup = null;
			try {
				String theUserName = null;
				if (SVUtility.IsAffirmative(useCurrentUser)) {
					theUserName = theCurrentUserName;
				} else {
					theUserName = username;
				}
				List<UserModel> userModels = new List<UserModel>();
				if (theUserName != null) {
					int theUserNameIndex = theUserName.IndexOf("\\");
					if (theUserNameIndex != -1) {
						theUserName = theUserName.Substring(theUserNameIndex + 1);
					}
					string theFilter = "(&(objectCategory=User)(" + userNameAttribute + "=" + EscapeLdapFilterValue(theUserName) + "))";
					String[] theResults = DoLdapQuery(theFilter, attribute);
					if (theResults != null) {
						for (int i = 0; i < theResults.Length; i++) {
							String theAttributeValue = theResults[i];
							if (theAttributeValue != null) {
								// Each attribute value is resolved against the role group in the
								// teamspace, so directory users outside the group are dropped.
								UserModel isfResidual = GetUser(theAttributeValue, theContext.PerformerDefModel.RoleID, theContext.TeamspaceId).Result;
								if (isfResidual != null) {
									userModels.Add(isfResidual);
								}
							}
							// For a non-team performer only the first attribute value is tried,
							// whether or not it resolved.
							if (!isTeam) {
								break;
							}
						}
					}
				}
				// Every line appends to a client `html` string or fills a `users` array. Field
				// names combine the performer ID and process-definition ID, and GetPerformers
				// rebuilds the same names to read the post.
				if (userModels.Count > 0) {
					string theId = thePerformer.ID.ToString();
					theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" name=\\\"Performer_" + theId.ToString() + "_" + theProcDef.ID.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(thePerformer.Name) + "\\\">\";");
					theStringWriter.WriteLine("var users = new Array();");
					for (int i = 0; i < userModels.Count; i++) {
						UserModel UserModel = userModels[i];
						theStringWriter.WriteLine("var user = new Object();");
						// This hashed id is the recipient part of every Recipient*_ field name.
						// GetPerformers reads it back from RecipientId_ and converts it to a Guid.
						String theIdString = GetLoginNameHash(UserModel.UserName);
						theStringWriter.WriteLine("user.id = \"" + theIdString + "\";");
						// Both the display name and the login name fields are filled from
						// UserName.
						theStringWriter.WriteLine("user.name = \"" + UserModel.UserName + "\";");
						theStringWriter.WriteLine("users.push(user);");
						String theParameterName = "RecipientFullName_" + theIdString + "_" + theId + "_" + theProcDef.ID.ToString();
						theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theParameterName + "\\\" name=\\\"" + theParameterName + "\\\" value=\\\"" + UserModel.UserName + "\\\">\";");
						theParameterName = "RecipientLoginName_" + theIdString + "_" + theId + "_" + theProcDef.ID.ToString();
						theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theParameterName + "\\\" name=\\\"" + theParameterName + "\\\" value=\\\"" + UserModel.UserName + "\\\">\";");
						theParameterName = "RecipientEmail_" + theIdString + "_" + theId + "_" + theProcDef.ID.ToString();
						theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theParameterName + "\\\" name=\\\"" + theParameterName + "\\\" value=\\\"" + UserModel.Email + "\\\">\";");
						// With display off, every resolved user is posted as a recipient, because
						// each gets its own hidden RecipientId_ field.
						if (display == false) {
							theParameterName = "RecipientId_" + theId.ToString() + "_" + theProcDef.ID.ToString();
							theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theParameterName + "\\\" name=\\\"" + theParameterName + "\\\" value=\\\"" + theIdString + "\\\">\";");
						}
					}
					if (display == true) {
						theStringWriter.WriteLine(@"
								html += ""<tr>"";
								html += ""<td style=\""width: 20%\"" align=\""right\"" class=\""sv-swimlane-name\"">"";");
						theStringWriter.WriteLine("html += \"" + EncodeHtmlForScript(thePerformer.Name) + "\";");
						theStringWriter.WriteLine(@"
								html += ""</td>"";
								html += ""<td style=\""width: 80%\"">"";");
						theStringWriter.Write("html += ");
						// With display on, the RecipientId_ values come from the control that
						// SVCreateGroup builds under this name.
						theStringWriter.WriteLine("SVCreateGroup(users, \"RecipientId_" + theId.ToString() + "_" + theProcDef.ID.ToString() + "\");");
						theStringWriter.WriteLine(@"
								html += ""</td>"";
								html += ""</tr>"";");
					}
					theStringWriter.Close();
					theMarkup = theStringWriter.ToString();
				} else if (allowSelect) {
					PerformerResolutionManagerSelectFromRoleImpl selectFrom = null;
					selectFrom = new PerformerResolutionManagerSelectFromRoleImpl(null,
						performerService, userService, groupService, loggerFactory, configurationFactoryDefaultImpl); 
					
					theMarkup = selectFrom.GetMarkup(theContext);
				}
			} catch (Exception) {
				throw;
			}
			return theMarkup;
		}

		/// <summary>
		/// Stores each performer found in the post or for the current user, stamping both
		/// OriginalProcId and ProcId with the running process's ID. When none is found, the
		/// select-from-role resolver processes the context instead. Always returns true.
		/// </summary>
		public bool Process(PerformerResolutionManagerProcessContext theContext)
        {
            List<WFPerformerModel> thePerformers = GetPerformers(theContext);
            if (thePerformers != null && thePerformers.Count > 0)
            {
                foreach (WFPerformerModel thePerformer in thePerformers)
                {
                    thePerformer.OriginalProcId = theContext.Process.ID;
                    thePerformer.ProcId = theContext.Process.ID;
                    performerService.Store(thePerformer);
                }
            }
            else
            {
                {
                    PerformerResolutionManagerSelectFromRoleImpl selectFrom = null;
                    selectFrom = new PerformerResolutionManagerSelectFromRoleImpl(null, performerService, userService, groupService,
                        loggerFactory, configurationFactoryDefaultImpl);
                    selectFrom.Process(theContext);
                }
            }
            return true;
        }

        /// <summary>
        /// Uses one of two paths. When posted key/value pairs exist, the recipients named in the
        /// RecipientId_ fields written by GetMarkup become performers. When no pairs exist, the
        /// current user, if found in the role group, becomes the sole performer.
        /// </summary>
        public override List<WFPerformerModel> GetPerformers(PerformerResolutionManagerProcessContext theContext) {
			List<WFPerformerModel> thePerformers = new List<WFPerformerModel>();

			if (theContext.KeyValuePairCollection != null && theContext.KeyValuePairCollection.GetKeys()!= null &&  theContext.KeyValuePairCollection.GetKeys().Length > 0) {
				WFProcessModel theProc = theContext.Process;
				WFProcDefModel theProcDef = theContext.ProcDefModel;

				// The process's own definition takes precedence over the context's, so field names
				// are rebuilt with that definition's ID.
				if (theProc != null && theProc.WFProcDefModel != null) {
					theProcDef = theProc.WFProcDefModel;
				}

				Guid theProcId = theProcDef.ID;
				WFPerformerDefModel thePerformer = theContext.PerformerDefModel;
				string thePerformerId = thePerformer.ID.ToString();
				string thePerformerPostKey = "Performer_" + thePerformerId + "_" + theProcDef.ID.ToString();
				string theValue = theContext.KeyValuePairCollection.GetValue(thePerformerPostKey);
				// The Performer_ field carries the performer name written by GetMarkup. Without
				// it, nothing from the post is used and the list stays empty.
				if (theValue != null && theValue.Length > 0) {
					string[] theRecipientPostKeys = theContext.KeyValuePairCollection.GetValues("RecipientId_" + thePerformerId + "_" + theProcId.ToString());
					if (theRecipientPostKeys != null && theRecipientPostKeys.Length > 0) {
						foreach (string theRecipientPostKey in theRecipientPostKeys) {
							string recipientId = theRecipientPostKey;
							if (recipientId.Length > 0) {
								string theRecipientName = null;
								string theUserName = null;
								string theEmail = null;
								string[] theRecipientNameArray = theContext.KeyValuePairCollection.GetValues("RecipientFullName_" + recipientId.ToString() + "_" + thePerformerId + "_" + theProcId.ToString());
								if (theRecipientNameArray != null && theRecipientNameArray.Length > 0) {
									theRecipientName = theRecipientNameArray[0];
								}
								string[] theUserNameArray = theContext.KeyValuePairCollection.GetValues("RecipientLoginName_" + recipientId.ToString() + "_" + thePerformerId + "_" + theProcId.ToString());
								if (theUserNameArray != null && theUserNameArray.Length > 0) {
									theUserName = theUserNameArray[0];
								}
								string[] theEmailArray = theContext.KeyValuePairCollection.GetValues("RecipientEmail_" + recipientId.ToString() + "_" + thePerformerId + "_" + theProcId.ToString());
								if (theEmailArray != null && theEmailArray.Length > 0) {
									theEmail = theEmailArray[0];
								}
								// Recipients without a posted login name are skipped. A
								// recipientId that is not Guid-formatted makes new Guid throw
								// FormatException.
								if (theUserName != null && theUserName.Length > 0) {
									theRecipientName = SVUtility.SafeToString(theRecipientName);
									theEmail = SVUtility.SafeToString(theEmail);
									WFPerformerModel thePerformerModel = new WFPerformerModel(theProcDef.ID, theValue, theUserName, new Guid(recipientId), theEmail, theRecipientName, theUserName);
									thePerformers.Add(thePerformerModel);
								}
							}
						}
					}
				}
			} else {
				// Nothing was posted, so the current user name is resolved through GetUser against
				// the role group.
				Hashtable theOptions = theContext.Options;
				Guid theTeamspaceId = theContext.TeamspaceId;
				Guid strTenantId = theContext.TeamspaceId;
				string theCurrentUserName = theContext.CurrentUserName;
				WFPerformerDefModel thePerformer = theContext.PerformerDefModel;

				Task<UserModel> getUserTask = Task.Run(async () => await
					GetUser(theCurrentUserName,	thePerformer.RoleID, theContext.TeamspaceId));

				// Blocks until the lookup finishes. A failure inside GetUser surfaces from Wait as
				// an AggregateException.
				getUserTask.Wait();
				UserModel theUser = getUserTask.Result;
				if (theUser != null) {
					Guid theId = theUser.UserId;
					string theName = theUser.UserName;
					string theUserName = theUser.UserName;
					string theEmail = theUser.Email;
					WFProcessModel theProc = theContext.Process;
					// Uses Guid.Empty when the context has no process. This path passes the
					// process ID, while the posted path passes the definition ID.
					Guid theProcId = Guid.Empty;
					if (theProc != null) {
						theProcId = theProc.ID;
					}
					WFPerformerModel thePerformerModel = new WFPerformerModel(theProcId, thePerformer.Name, theUserName, theId, theEmail, theName, theUserName);
					thePerformers.Add(thePerformerModel);
				}
			}
			return thePerformers;
		}

		public List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext)
		{
			return null;
		}

		
	}
}
