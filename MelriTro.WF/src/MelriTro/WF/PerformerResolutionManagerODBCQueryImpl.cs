/*
 * Resolves workflow performers by running a configured database query over a named connection and
 * turning the first column of each returned row into a user. DoQuery builds positional query
 * parameters either from property values of a chosen document, when argument names are given, or
 * by substituting values into the query text. It then binds an @svoriginator placeholder to the
 * caller's login name. It blocks on the async file-property and database services. The connection
 * name and stored-procedure flag are inherited settings.
 */
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.Workflow.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;

namespace MelriTro.WF
{
    public class PerformerResolutionManagerODBCQueryImpl : PerformerResolutionManagerQueryCommon, IPerformerResolutionManager
    {
        /// <summary>
        /// Built in the constructor from the supplied factory rather than injected directly.
        /// </summary>
        readonly ILogger<PerformerResolutionManagerODBCQueryImpl> logger = null;
        readonly FinxContext FinxContext = null;
        readonly IFilePropertiesService FilePropertiesService = null;
        readonly IUserService UserService = null;
        readonly INewDataItemService NewDataItemService = null;
        readonly IDatabaseConnectionManager DatabaseConnectionManager;
        /// <summary>
        /// Shared dependencies go to the base class, and this class keeps its own references for
        /// the query path.
        /// </summary>
        public PerformerResolutionManagerODBCQueryImpl(string theArguments, IUserService userService, Workflow.IPerformerService performerService, ILoggerFactory logFactory, SharedInfra.IServices.IGroupService groupService, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, FinxContext finxContext, IFilePropertiesService filePropertiesService, INewDataItemService newDataItemService, IDatabaseConnectionManager databaseConnectionManager) : base(theArguments, userService, performerService, logFactory, groupService, configurationFactoryDefaultImpl, finxContext, newDataItemService)
        {
            logger = new Logger<PerformerResolutionManagerODBCQueryImpl>(logFactory);
            FinxContext = finxContext;
            FilePropertiesService = filePropertiesService;
            UserService = userService;
            NewDataItemService = newDataItemService;
            DatabaseConnectionManager = databaseConnectionManager;

        }
        /// <summary>
        /// Returns null when the connection name or query is empty, when a named argument has no
        /// value on the document, or when the query returns no rows. If rows come back but no user
        /// matches, it returns an empty list.
        /// </summary>
        public override List<UserModel> DoQuery(Guid theSiteGuid, string theLoginName, Guid theReferenceId, string theQuery, string theArguments, string theFormXml, ProcessDataItemType ProcessDataItemType, Guid DocumentLibraryId, Guid DocumentId, Guid theWebGuid)
        {
            logger.LogDebug("Entering");
            List<UserModel> foundValue = null;
            LibraryType libType = LibraryType.Task;
            if (ConnectionName != null && ConnectionName.Length > 0)
            {
                if (theQuery != null && theQuery.Length > 0)
                {
                    try
                    {
                        List<string> queryArguments = new List<string>();
                        List<string> queryValues = new List<string>();
                        List<string> queryTypes = new List<string>();

                        //performer resolutions has argument overrides die too
                        if (DocumentLibraryId != Guid.Empty && DocumentId != Guid.Empty)
                        {
                            //grab all file properties in order to determine whether the arguments in the package need substitutions from our chosen file
                            FileProperties theFileProps = null;
                            // If the item type's name doesn't parse as a LibraryType, TryParse
                            // sets libType to its default value before the lookup.
                            Task<FileProperties> theGetFilePropsTask = Task.Run(async () =>
                            {
                                Enum.TryParse(ProcessDataItemType.ToString(), out libType);
                                return await FilePropertiesService.GetFileProperties(FinxContext, DocumentLibraryId, libType, DocumentId);
                            });

                            // Reading Result waits synchronously for the property lookup to
                            // finish.
                            if (theGetFilePropsTask.Result != null)
                            {
                                theFileProps = theGetFilePropsTask.Result;

                            }
                            // Named arguments take their values from document properties, and the
                            // query text itself is left untouched.
                            if (theArguments != null && theArguments.Length > 0)
                            {
                                //argument overrides are going to be an a,b,c,d comma separated result
                                string[] inputArgs = theArguments.Split(',');
                                // For example, "[Amount], Status" yields the property names
                                // "Amount" and "Status".
                                for (int i = 0; i < inputArgs.Length; i++)
                                {
                                    //each may also contain spaces and brackets to be omitted
                                    string inputField = inputArgs[i].Trim(' ', '[', ']');
                                    FileProperty theFoundProp = theFileProps?[inputField];
                                    Type theCheckType = theFoundProp?.Type;
                                    try
                                    {
                                        object theFoundObject = theFileProps?[inputField]?.Value;
                                        // A missing property or an empty string value ends the
                                        // whole method with null, so the query never runs with a
                                        // partial filter.
                                        if (theFoundObject == null || (theFoundObject.GetType() == typeof(string) && ((string)theFoundObject).Length == 0))
                                        {
                                            //no filter to perform
                                            return null;
                                        }
                                        queryArguments.Add(inputField);
                                        queryTypes.Add(theCheckType.ToString());
                                        queryValues.Add(theFoundObject.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.LogError("Exception thrown: {0}", ex.ToString());
                                        throw;
                                    }
                                }
                            }
                            else
                            {
                                //convert task json to xml
                                string taskXml = null;
                                // Only task items supply form XML, so other library types pass
                                // null to the substitution.
                                if (libType == LibraryType.Task)
                                {
                                    taskXml = SVCoreUtility.GetFormXml(DocumentId, NewDataItemService);
                                }
                                // Without named arguments, values are written directly into the
                                // query text and no positional parameters are added here.
                                theQuery = ProcessArgumentSubstitutions(theQuery, FinxContext, theReferenceId.ToString(), taskXml, true, false, UserService);
                            }

                        }

                        // This check also runs when no document was given, so originator binding
                        // doesn't depend on the document branch.
                        if (theArguments == null || theArguments.Length == 0)
                        {
                            if (theQuery.IndexOf("@svoriginator") != -1)
                            {
                                var theParam = new QueryParameterModel();
                                // The placeholder becomes a positional ? marker, bound to the
                                // lowercased login name below.
                                theQuery = theQuery.Replace("@svoriginator", "?");
                                queryArguments.Add("@svoriginator");
                                queryValues.Add(theLoginName.ToLower());
                                queryTypes.Add(theLoginName.GetType().ToString());
                            }
                        }

                        // Parameters are copied in list order, which matters because ? markers are
                        // positional.
                        QueryParameterModel[] theArgs = new QueryParameterModel[queryArguments.Count];
                        for (int i = 0; i < queryArguments.Count; i++)
                        {
                            QueryParameterModel param = new QueryParameterModel
                            {
                                ParameterName = queryArguments[i],
                                ParameterType = queryTypes[i],
                                ParameterValue = queryValues[i]
                            };
                            theArgs[i] = param;
                        }

                        // The connection manager takes an array of queries, and this call sends
                        // exactly one, run as a reader.
                        DatabaseQueryModel[] databaseQueryModel = new DatabaseQueryModel[1];
                        DatabaseQueryModel Query = new DatabaseQueryModel
                        {
                            QueryString = theQuery,
                            IsStoredProc = IsStoredProcedure,
                            ExecuteReader = true,
                            ReplaceQuotes = true,
                            QueryParameters = theArgs
                        };
                        databaseQueryModel[0] = Query;
                        // The untyped operation result is cast to Task<Object>. Wait then blocks
                        // the caller until the query completes.
                        Task<Object> dataObj = Task.Run(async () =>
                            await (Task<Object>)DatabaseConnectionManager.DatabaseConnectionManagerOperation(ConnectionName,databaseQueryModel));

                        dataObj.Wait();
                        // The result is treated as a DataTable, so another result type would throw
                        // here.
                        var queryResult = (DataTable)dataObj.Result;
                        // With zero rows, foundValue stays null rather than becoming an empty
                        // list.
                        if (queryResult.Rows.Count > 0)
                        {
                            foundValue = new List<UserModel>();

                            foreach (DataRow theRow in queryResult.Rows)
                            {
                                // Only the first column is read, and each row is treated as one
                                // user identifier.
                                var resultData = theRow[0].ToString();

                                // The lookup is scoped to the current tenant, and .Value throws if
                                // TenantId has no value.
                                var users = GetUser(resultData, FinxContext.TenantId.Value);

                                if (users != null && users.Count > 0)
                                {
                                    // Only the first match per row is kept. Rows with no match are
                                    // skipped, and duplicates across rows are not removed.
                                    foundValue.Add(users.FirstOrDefault());
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and rethrown, so callers see the original exception.
                        logger.LogError("Exception thrown: {0}", ex.ToString());
                        throw;
                    }
                    finally
                    {
                    }
                }
                else
                {
                    // Falls through to return null.
                    logger.LogInformation("The query string was either null or zero-length.");
                }
            }
            else
            {
                // Despite the wording, this checks the connection name, and the method falls
                // through to return null.
                logger.LogInformation("The connection string was either null or zero-length.");
            }
            logger.LogDebug("Exiting");
            return foundValue;
        }
    }
}
