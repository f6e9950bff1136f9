/*
 * Resolves workflow performers from reference data by reading a column of login names from a
 * reference data solution and turning each name into a UserModel. The constructor parses the
 * argument string once into fields: appname, list and column for the main lookup, and poolsite,
 * poollist and poolcolumn for an optional pool lookup. DoQuery and GetPool both route into
 * InternalDoQuery with their own set of values. InternalDoQuery obtains form XML when the item
 * type needs it, substitutes arguments into the query text, sends a filter query through the data
 * store service, and collects one user per matching row. Failures are logged and produce an empty
 * or partial list rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.Workflow.Shared.Models;
using MelriTro.WF.Models;
using MelriTro.Workflow.Shared;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelriTro.WF.Performers
{
    /// <summary>
    /// Executes a particular query configured on an instance of PerformerResolutionManager.
    /// </summary>
    public class PerformerResolutionManagerReferenceDataQueryImpl : PerformerResolutionManagerQueryCommon
    {
        /// <summary>
        /// Each of these strings comes from one key of the parsed argument table; a key that is
        /// absent leaves its field null, since a Hashtable returns null for a missing key.
        /// </summary>
        private readonly string site = null;
        private readonly string appname = null;
        private readonly string libraryname = null;
        private readonly string list = null;
        private readonly string column = null;
        private readonly string query = null;
        private readonly string poolSite = null;
        private readonly string poolColumn = null;
        private readonly string poolList = null;
        private readonly IUserService userService = null;
        private readonly INewDataItemService dataItemService = null;
        private readonly IDataStoreService dataStoreService = null;
        private readonly FinxContext finxContext = null;
        private readonly IGroupService groupService = null;
        private readonly ILoggerFactory logFactory = null;
        private readonly MelriTro.Workflow.IPerformerService performerService = null;
        private readonly ILogger<PerformerResolutionManagerReferenceDataQueryImpl> logger = null;
        public PerformerResolutionManagerReferenceDataQueryImpl(string theArguments, IUserService userService, MelriTro.Workflow.IPerformerService performerService, ILoggerFactory logFactory, IGroupService groupService, FinxContext finxContext, MelriTro.Workflow.Shared.ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, IDataStoreService dataStoreService, INewDataItemService dataItemService) : base(theArguments, userService, performerService, logFactory, groupService, configurationFactoryDefaultImpl, finxContext, dataItemService)
        {
            logger = new Logger<PerformerResolutionManagerReferenceDataQueryImpl>(logFactory);
            logger.LogDebug("Entering");
            this.userService = userService;
            this.groupService = groupService;
            this.logFactory = logFactory;
            this.performerService = performerService;
            this.finxContext = finxContext;
            this.dataStoreService = dataStoreService;
            this.dataItemService = dataItemService;
            // The keys read here are lower case, for example "poolsite" and "poollist".
            Hashtable args = Utils.ParseArguments(theArguments);
            site = (string)args["site"];
            list = (string)args["list"];
            column = (string)args["column"];
            query = (string)args["query"];
            poolSite = (string)args["poolsite"];
            poolList = (string)args["poollist"];
            poolColumn = (string)args["poolcolumn"];
            appname = (string)args["appname"];
            libraryname = (string)args["libraryname"];
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// The query text comes from the inherited Query property, and the list and column come
        /// from the parsed arguments. The appname argument selects the application that is queried.
        /// </summary>
        public override List<UserModel> DoQuery(Guid theSiteGuid, string theLoginName, Guid theReferenceId, string theQuery, string theArguments, string theFormXml, ProcessDataItemType ProcessDataItemType, Guid DocumentLibraryId, Guid DocumentId, Guid theWeGuid)
        {
            logger.LogDebug("Entering");
            // Reference Data does not support Query so use the PR List

            // Because the ReferenceData does not contain user information this code must do a set of additional calls for each user in the list

            List<UserModel> queryResults = this.InternalDoQuery(this.appname, theReferenceId, this.Query, this.list, this.column, theFormXml, theSiteGuid, DocumentId, theWeGuid, DocumentLibraryId, ProcessDataItemType);

            logger.LogDebug("Exiting");
            return queryResults;

        }

        public override List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext)
        {
            logger.LogDebug("Entering");
            List<UserModel> users = new List<UserModel>();
            // The pool is resolved only when all three pool arguments are non-empty. For example,
            // if poolcolumn is missing, the method returns an empty list, not null.
            if (!String.IsNullOrEmpty(poolSite) && !String.IsNullOrEmpty(poolList) && !String.IsNullOrEmpty(poolColumn))
            {
                // Passes poolsite in the application-name position. The context's TeamspaceId
                // becomes the site id on the query model, and its TenantId is the id passed to
                // GetUser.
                users = this.InternalDoQuery(this.poolSite, theContext.ReferenceId, this.PoolQuery, this.poolList, this.poolColumn, theContext.FormXml, theContext.TeamspaceId, theContext.DocumentId, theContext.TenantId, theContext.DocumentLibraryId, theContext.Process.ProcessDataItemType);
            }
            logger.LogDebug("Exiting");
            return users;
        }

        /// <summary>
        /// Performs the SOQL query to the user list.
        /// </summary>
        /// <param name="theReferenceId">The ReferenceId is the longid from the par_process table, which is used in GUID substitutions.</param>
        /// <param name="query">The SOQL query.</param>
        /// <param name="list">The list to substitute in the SOQL query.</param>
        /// <param name="column">The column to substitute in the SOQL query.</param>
        /// <returns>The list of UserModels which matched the query.</returns>
        private List<UserModel> InternalDoQuery(string queryAppName, Guid theReferenceId, string query, string list, string column, string formXml, Guid theSiteGuid, Guid documentId, Guid theWebGuid, Guid documentLibraryId, ProcessDataItemType dataItemType)
        {
            logger.LogDebug("Entering");
            List<UserModel> users = new List<UserModel>();

            // With no list or column there is nothing to look up, so the method returns an empty
            // list.
            if (!String.IsNullOrEmpty(list) && !String.IsNullOrEmpty(column))
            {

                // if appropriate ensure the form is loaded as this can contain GUID substitutions from SV forms.
                logger.LogDebug("About to get the list '{0}'.", list);
                String formXml2 = null;
                // For FormSolution items the form XML is loaded by document id and the caller's
                // formXml is ignored. If the id is empty or the load fails, formXml2 stays null
                // and substitution runs without form data.
                if (dataItemType == ProcessDataItemType.FormSolution)
                {
                    if(documentId != Guid.Empty)
                    {
                        logger.LogInformation("The list is a form list.");
                        try
                        {
                            formXml2 = SVCoreUtility.GetFormXml(documentId, dataItemService);
                        }
                        catch (Exception e)
                        {
                            logger.LogInformation("Got error while trying to get the ListItem and its Xml.");
                            logger.LogError("Exception thrown: {0}", e.ToString());
                        }
                    }
                }
                else
                {
                    formXml2 = formXml;
                }

                // performs GUID substitutions on the query do not substitute list.column conditions as those will be substituted in the SQL
                String finalSoql = query;

                if (list != null)
                {
                    // Substitution uses the reference id as text and the form XML chosen above.
                    finalSoql = this.ProcessArgumentSubstitutions(query, this.finxContext, theReferenceId.ToString(), formXml2, false, false, userService);
                }

                // Only the configured column is requested, passed as a one-element list.
                var qm = new List<string>() { column };

                var queryModel = new ReferenceSchemaQueryModel();
                queryModel.AppName = queryAppName;
                queryModel.LibraryName = libraryname;
                queryModel.SolutionName = list;
                queryModel.ColumnName = qm;
                queryModel.TeamspaceId = theSiteGuid;
                // A null substitution result becomes an empty string, so the query model never
                // carries a null query.
                queryModel.Query = finalSoql ?? String.Empty;
                
                try

                {
                    // The async lambda returns the service's task, so this outer Result yields
                    // that inner task, and the next line blocks again on its Result to get the
                    // payload.
                    Task<ServiceResponse<JObject>> queryData = Task.Run(async () => dataStoreService.GetReferenceDataByFilterQuery(queryModel)).Result;
                    JToken valueToken;
                    // TryGetValue leaves valueToken null when the response has no "Value"
                    // property, and the method then returns no users.
                    queryData.Result.Result.TryGetValue("Value", out valueToken);

                    if (valueToken != null)
                    {
                        // The token is serialised and parsed again as a JArray. Each element is
                        // cast to JObject in the loop, so a non-object element throws and is
                        // handled by the catch below.
                        JArray values = JsonConvert.DeserializeObject<JArray>(valueToken.ToString());
                        foreach (JObject jObject in values)
                        {
                            // Rows that lack the column are skipped without a log entry.
                            if (jObject.ContainsKey(column))
                            {
                                // The column's text is taken as a login name.
                                string loginName = jObject.GetValue(column).ToString();
                                // there will not be user information or personalization profile settings
                                // this will prompt another query to get the data
                                List<UserModel> user = GetUser(loginName, theWebGuid);
                                if (user.Any())
                                {
                                    users.Add(user.FirstOrDefault());
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // A failure anywhere in the query or the loop stops processing, but users
                    // added before the failure are still returned, because the list is declared
                    // outside the try.
                    logger.LogInformation("Error while trying to get the list from Reference Data");
                    logger.LogError("Exception thrown: {0}", e.ToString());
                }

            }

            logger.LogDebug("Exiting");
            return users;
        }
    }
}
