/*
 * Resolves workflow performers by running a configured SQL query or stored procedure against a
 * named database connection and turning each returned row into a user. The constructor hands its
 * services to the base class and keeps the ones DoQuery needs. DoQuery builds query parameters in
 * one of three ways: from document property values named in the arguments, from the originator's
 * login name, or by substituting values into the query text. It then runs the query through the
 * database connection manager and looks up a user for the first column of each row. The connection
 * name and stored-procedure flag are read from members this class uses but never sets.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{
    /// <summary>
    /// This is the PerformerResolutionManager using ADO.NET Query.
    /// This implementation executes a query that is stored in the configuration
    /// object and returns a list of zero or more Users as a result set.
    /// The query looks like this: SELECT [users catalog GUID] as UsersGUID from TABLE where FIELD = [Document/FormFieldVariable]
    /// The arguments parameter is a comma-separated list of document properties
    /// whose values are passed to the query as parameters.
    /// </summary>
    public class PerformerResolutionManagerAdoNetQueryImpl : PerformerResolutionManagerQueryCommon, IPerformerResolutionManager
    {
        /// <summary>
        /// Context passed to the file property lookup; its TenantId scopes each user lookup.
        /// </summary>
        private readonly MelriTro.SharedInfra.FinxContext finxContext;
        private readonly MelriTro.SharedInfra.IServices.IUserService userService = null;
        private readonly MelriTro.SharedInfra.IServices.IGroupService groupService = null;
        private readonly ILogger<PerformerResolutionManagerAdoNetQueryImpl> logger = null;
        private readonly MelriTro.Workflow.IPerformerService performerService = null;
        /// <summary>
        /// Supplies the document property values that become query parameters when arguments are
        /// configured.
        /// </summary>
        private readonly IFilePropertiesService filePropertiesService = null;
        private readonly INewDataItemService newDataItemService = null;
        /// <summary>
        /// Runs the finished query against the database named by ConnectionName.
        /// </summary>
        private readonly MelriTro.SharedInfra.IDatabaseConnectionManager databaseConnectionManager = null;

        // -------------------------------------------------------------------
        /// <summary>
        ///  CONSTRUCTOR.  - this is called by the workflow manager, passing in
        ///  the settings parameter - which are those settings as defined in the
        ///  performer resolution configuration.
        /// </summary>
        /// <param name="theArguments"></param>
        /// <param name="userService"></param>
        /// <param name="performerService"></param>
        /// <param name="logFactory"></param>
        /// <param name="groupService"></param>
        /// <param name="configurationFactoryDefaultImpl"></param>
        /// <param name="finxContext"></param>
        /// <param name="filePropertiesService"></param>
        /// <param name="newDataItemService"></param>
        /// <param name="databaseConnectionManager"></param>
        public PerformerResolutionManagerAdoNetQueryImpl(
            String theArguments,
            MelriTro.SharedInfra.IServices.IUserService userService,
            MelriTro.Workflow.IPerformerService performerService,
            Microsoft.Extensions.Logging.ILoggerFactory logFactory,
            MelriTro.SharedInfra.IServices.IGroupService groupService,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            MelriTro.SharedInfra.FinxContext finxContext,
            IFilePropertiesService filePropertiesService,
            INewDataItemService newDataItemService,
            MelriTro.SharedInfra.IDatabaseConnectionManager databaseConnectionManager)
            : base(theArguments, userService, performerService, logFactory, groupService, configurationFactoryDefaultImpl, finxContext, newDataItemService)
        {
            // Logger is built from the factory rather than injected, so its category is this
            // class.
            logger = new Logger<PerformerResolutionManagerAdoNetQueryImpl>(logFactory);
            this.finxContext = finxContext;
            this.filePropertiesService = filePropertiesService;
            this.userService = userService;
            this.newDataItemService = newDataItemService;
            this.databaseConnectionManager = databaseConnectionManager;
        }

        // --------------------------------------------------------------------
        // METHODS - this is where we execute the ADO.NET query and return the user
        // result set.
        // --------------------------------------------------------------------

        /// <summary>
        /// Executes a SQL Statement against the database specified in the connection name
        /// to retrieve organization codes. Each organization code is matched
        /// to the Users table to get the user.
        /// </summary>
        /// <param name="theSiteGuid">The App ID</param>
        /// <param name="theLoginName">Login Name of the User</param>
        /// <param name="theReferenceId">Task ID or Form Data Item ID</param>
        /// <param name="theQuery">SQL Query or Stored Proc to execute</param>
        /// <param name="theArguments">Arguments in the SQL Query or Stored Proc</param>
        /// <param name="theFormXml">SV Form Xml</param>
        /// <param name="ProcessDataItemType"></param>
        /// <param name="DocumentLibraryId">Document Library ID</param>
        /// <param name="DocumentId">Document ID</param>
        /// <param name="theWebGuid">Web ID</param>
        /// <returns>The users that were found, or null</returns>
        public override List<UserModel> DoQuery(Guid theSiteGuid, string theLoginName, Guid theReferenceId, string theQuery, string theArguments, string theFormXml, ProcessDataItemType ProcessDataItemType, Guid DocumentLibraryId, Guid DocumentId, Guid theWebGuid)
        {
            logger.LogDebug("Entering PerformerResolutionManagerAdoNetQueryImpl");

            // These three lists are parallel: index x in each describes the same parameter, and
            // they are zipped together by index when the query is built, so every Add must happen
            // on all three.
            var paramList = new List<string>();
            var paramTypes = new List<string>();
            var paramValues = new List<string>();
            List<UserModel> theUserList = null;
            var fieldOrVariableValueList = new List<string>();
            // Keeps its SharePoint default unless the arguments branch reassigns it, so in the
            // no-argument branch the form XML check below sees SharePoint.
            LibraryType libType = LibraryType.SharePoint;
            // Cleared when any configured argument has no value; the query is then skipped and
            // null is returned.
            var doQuery = true;

            // With no connection name nothing runs and the method returns null after logging a
            // warning.
            if (ConnectionName != null && ConnectionName.Length > 0)
            {
                if (theQuery != null && theQuery.Length > 0)
                {
                    try
                    {
                        // Document properties can only be read when both the library and the
                        // document are known; otherwise only originator substitution is possible.
                        if (DocumentLibraryId != Guid.Empty && DocumentId != Guid.Empty)
                        {
                            FileProperties theFileProperties = null;                            

                            if (theArguments != null && theArguments.Length > 0)
                            {
                                logger.LogInformation("Retrieving custom properties from the document.");
                                // The asynchronous lookup runs on the thread pool, and reading
                                // Result below blocks until it completes.
                                var theTask = Task.Run(async () =>
                                {
                                    // Maps the item type to a library type by enum name; if no
                                    // name matches, TryParse sets libType to the enum's zero
                                    // value.
                                    Enum.TryParse(ProcessDataItemType.ToString(), out libType);
                                    return await filePropertiesService.GetFileProperties(finxContext, DocumentLibraryId, libType, DocumentId).ConfigureAwait(true);

                                });

                                // If no properties come back, theFileProperties stays null, every
                                // argument below resolves to null, and the query is skipped.
                                if (theTask.Result != null)
                                {
                                    theFileProperties = theTask.Result;
                                }

                                // For example, "[Department], [Region]" splits into two entries,
                                // and trimming spaces and brackets from each end leaves
                                // "Department" and "Region".
                                var valueList = theArguments.Split(',');

                                foreach (var theArgs in valueList)
                                {
                                    var argument = theArgs.Trim(new char[] { ' ', '[', ']' });

                                    try
                                    {
                                        object fieldOrVariableValue = theFileProperties?[argument]?.Value;
                                        var fieldOrVariable = theFileProperties?[argument];
                                        var fieldOrVariableType = fieldOrVariable?.Type;

                                        // A null or empty string value disables the query but
                                        // continues the loop, so later arguments are still read
                                        // and logged.
                                        if (fieldOrVariableValue == null ||
                                            (fieldOrVariableValue.GetType() == typeof(string) && ((string)fieldOrVariableValue).Length == 0))
                                        {
                                            logger.LogInformation("Field was NULL.  Returning NULL.");
                                            doQuery = false;
                                            continue;
                                        }

                                        paramList.Add(argument);
                                        paramTypes.Add(fieldOrVariableType.ToString());
                                        fieldOrVariableValueList.Add(fieldOrVariableValue.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.Write(ex.Message);
                                        logger.LogError("Exception thrown: {0}", ex.ToString());
                                        // Rethrowing sends the exception to the outer handler,
                                        // which logs it and lets the method return null.
                                        throw;
                                    }
                                }
                            }
                            else
                            {
                                if (theQuery.IndexOf("@svoriginator") != -1)
                                {
                                    logger.LogInformation("About to add the Originator.");
                                    // The named token becomes a positional "?" placeholder, so the
                                    // name stored in paramList is a label and the value's position
                                    // is what matters.
                                    theQuery = theQuery.Replace("@svoriginator", "?");
                                    paramList.Add("@svoriginator");
                                    // The login is lowercased before use, and its type string is
                                    // that of a .NET string.
                                    fieldOrVariableValueList.Add(theLoginName.ToLower());
                                    paramTypes.Add(theLoginName.GetType().ToString());
                                }
                                else
                                {
                                    // With no arguments and no originator token, values are
                                    // written into the query text itself instead of being passed
                                    // as parameters.
                                    string xmlDoc = null;

                                    if (libType == LibraryType.SharePoint)
                                    {
                                        logger.LogInformation("About to get the form XML.");
                                        xmlDoc = SVCoreUtility.GetFormXml(DocumentId, newDataItemService);
                                    }

                                    // Uses the reference ID and form XML to fill in the query
                                    // text; no parameters are added in this path.
                                    theQuery = ProcessArgumentSubstitutions(theQuery, finxContext, theReferenceId.ToString(), xmlDoc, true, false, userService);
                                }
                            }
                        }
                        else
                        {
                            // Without a document only the originator token is handled; a query
                            // without it runs with an empty parameter list.
                            if (theQuery.IndexOf("@svoriginator") != -1)
                            {
                                logger.LogInformation("About to add the Originator.");
                                theQuery = theQuery.Replace("@svoriginator", "?");
                                paramList.Add("@svoriginator");
                                fieldOrVariableValueList.Add(theLoginName.ToLower());
                                paramTypes.Add(theLoginName.GetType().ToString());
                            }
                        }
                        
                        if(doQuery)
                        {
                            // The array matches paramList in size and order, so the placeholders
                            // keep their positions; it is empty when no parameters were collected.
                            var queryParams = new QueryParameterModel[paramList.Count];

                            for (var x = 0; x < paramList.Count; x++)
                            {
                                var parameterModel = new QueryParameterModel
                                {
                                    ParameterName = paramList[x],
                                    ParameterType = paramTypes[x],
                                    ParameterValue = fieldOrVariableValueList[x]
                                };

                                queryParams[x] = parameterModel;
                            }


                            // Exactly one query is sent, with ExecuteReader set so the manager
                            // returns rows, which the cast below expects as a DataTable.
                            var databaseQueryModel = new DatabaseQueryModel[1];
                            databaseQueryModel[0] = new DatabaseQueryModel
                            {
                                QueryString = theQuery,
                                IsStoredProc = IsStoredProcedure,
                                ExecuteReader = true,
                                ReplaceQuotes = true,
                                QueryParameters = queryParams
                            };

                            // Waits synchronously for the database call; a fault or a result that
                            // is not a DataTable throws here and is caught by the outer handler.
                            var theTask = Task.Run(async () => await databaseConnectionManager.DatabaseConnectionManagerOperation(ConnectionName, databaseQueryModel).ConfigureAwait(true));
                            theTask.Wait();

                            var dataTable = (System.Data.DataTable)theTask.Result;

                            // Zero rows leaves theUserList null rather than an empty list.
                            if (dataTable.Rows.Count > 0)
                            {
                                theUserList = new List<UserModel>();
                                foreach (System.Data.DataRow row in dataTable.Rows)
                                {
                                    // Only the first column is used; a database null becomes an
                                    // empty string before the lookup.
                                    var theOrganizationCode = row[0].ToString();

                                    // TenantId must have a value, otherwise .Value throws and the
                                    // outer handler ends resolution.
                                    List<UserModel> theSV_UserList = GetUser(theOrganizationCode, finxContext.TenantId.Value);

                                    if (theSV_UserList != null && theSV_UserList.Count > 0)
                                    {
                                        logger.LogInformation("The user was found and is being added.");
                                        // Only the first matching user per row is added, so two
                                        // rows that resolve to the same user add it twice.
                                        theUserList.Add(theSV_UserList.FirstOrDefault());
                                    }
                                    else
                                    {
                                        logger.LogInformation("The user was NOT found.");
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown partway through the row loop leaves the users added
                        // so far in theUserList, so the caller can receive a partial list.
                        logger.LogError("Exception thrown (continuing): {0}", ex.ToString());
                        // The exception is not rethrown, as a failure to locate the user
                        // would result in the entire item failing to be created.
                    }
                }
                else
                {
                    logger.LogWarning("The query string was either null or zero-length.");
                }
            }
            else
            {
                logger.LogWarning("The connection string was either null or zero-length.");
            }

            logger.LogInformation("Exiting");

            // Returns null when the connection or query is missing, an argument value is empty, no
            // rows come back, or an exception occurs before the list is created.
            return theUserList;
        }
    }
}
