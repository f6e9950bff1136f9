/*
 * Manages a tenant's plugin configuration records, and lets callers read its workflow
 * configuration records. Every query is restricted to the tenant in the injected context. Create
 * and update look up the "Plugin" type's XSD, validate the submitted XML against it, and reconcile
 * the record name with the XML's name attribute before saving. Create, update and delete each
 * write an audit entry when auditing is enabled. For updates and deletes, the old values are
 * captured before SaveChangesAsync so they can be compared with the new state.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.WF.Common;

namespace MelriTro.WF.Services
{
    /// <summary>
    /// Each public method returns a ServiceResponse whose ResponseStatus tells the caller which
    /// case applied; errors are added to the response rather than thrown.
    /// </summary>
    public class ServerConfigurationService : IServerConfigurationService
    {
        private readonly IServerConfigurationRepository configRepository;
        private readonly IWFTypeLookupRepository lookupRepository;
        /// <summary>
        /// Supplies the TenantId that scopes every repository query and the LoggedInUserId recorded
        /// in audit entries.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly ILogger<ServerConfigurationService> logger;
        /// <summary>
        /// Each mutating method checks IsAuditEnabled on this logger, and only then builds the JSON
        /// snapshots passed to Audit.
        /// </summary>
        private readonly IAuditLog AuditLogger;

        public ServerConfigurationService(
             IServerConfigurationRepository configRepository, IWFTypeLookupRepository lookupRepository,
                FinxContext finxContext, ILogger<ServerConfigurationService> logger, IAuditLog auditLogger)
        {
            this.configRepository = configRepository;
            this.lookupRepository = lookupRepository;
            this.finxContext = finxContext;
            this.logger = logger;
            this.AuditLogger = auditLogger;
        }


        public ServiceResponse<IQueryable<WFServerConfigurationModel>> GetPlugins()
        {
            logger.LogDebug(Constants.Entering);
            ServiceResponse<IQueryable<WFServerConfigurationModel>> result = new ServiceResponse<IQueryable<WFServerConfigurationModel>>();

            // The repository query is filtered to active plugin rows of the current tenant and
            // projected into models; the result stays an IQueryable, so callers can still compose
            // and execute it.
            result.Result = configRepository.GetPluginsQuery(x => x.TenantId == finxContext.TenantId && x.Status == ServerConfigurationStatus.Active && x.Type == ServerConfigurationType.Plugin).Select(config => new WFServerConfigurationModel()
            {
                Id = config.Id,
                TenantId = config.TenantId,
                Name = config.Name,
                MetaData = config.MetaData,
                Status = ServerConfigurationStatus.Active,
                Type = config.Type
            }).AsQueryable();

            logger.LogDebug(Constants.Exiting);
            return result;
        }

        public async Task<ServiceResponse<bool>> CheckPluginNameExists(string pluginName)
        {
            logger.LogDebug(Constants.Entering);

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            // The name is trimmed and compared case-insensitively, so "  MyPlugin " matches a
            // stored "myplugin". A null pluginName throws at Trim before any query runs.
            var pluginExists = await configRepository.GetSingle(x => x.Name.Equals(pluginName.Trim(), StringComparison.InvariantCultureIgnoreCase) && x.TenantId == finxContext.TenantId && x.Type == ServerConfigurationType.Plugin);
            // A match sets Result true together with DuplicatePluginName. The caller must read
            // Result rather than the status to learn the answer.
            if (pluginExists != null)
            {
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.DuplicatePluginName;
                logger.LogDebug("Plugin Name: " + pluginName + "exists");
            }
            else
            {
                logger.LogDebug("Plugin Name " + pluginName + " does not exist");
                serviceResponse.Result = false;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            };
            logger.LogDebug(Constants.Exiting);
            return serviceResponse;
        }

        public async Task<ServiceResponse<string>> CreatePluginConfig(WFServerConfigurationModel configurationModel)
        {
            logger.LogDebug(Constants.Entering);
            ServiceResponse<string> serviceResponse = new ServiceResponse<string>();

            string strMessage = string.Empty;

            // The duplicate check is case-insensitive and scoped to the tenant. The name is not
            // trimmed here, and the rows are not filtered by type.
            var serverConfig = await configRepository.GetSingle(x => x.Name.Equals(configurationModel.Name, StringComparison.InvariantCultureIgnoreCase) && x.TenantId == finxContext.TenantId);
            if (serverConfig != null)
            {
                serviceResponse.AddError("Duplicate_Plugin_Name", "Plugin Config already exists with Plugin Name =" + configurationModel.Name + " under TenantId " + finxContext.TenantId);
                serviceResponse.ResponseStatus = ResponseStatus.DuplicatePluginName;
                return serviceResponse;
            }

            // The XSD used for validation is stored on the lookup row named "Plugin". Without that
            // row nothing can be validated, so the request is rejected.
            var lookup = await lookupRepository.GetSingle(x => x.Name.Equals("Plugin", StringComparison.InvariantCultureIgnoreCase));
            if (lookup == null)
            {
                logger.LogError("Validation failed. No XSD available to validate");
                serviceResponse.AddError("XSD_ValidationFailed", "Validation failed.No XSD available to validate");
                serviceResponse.ResponseStatus = ResponseStatus.ValidationError;
                return serviceResponse;
            }
            else if (!ValidateXSD(configurationModel.MetaData, lookup.ValidateSchema, out strMessage))
            {
                logger.LogError("Validation failed. Validation Message: {0}", strMessage);
                serviceResponse.AddError("Invalid_XML_Format", strMessage);
                serviceResponse.ResponseStatus = ResponseStatus.InValidFormat;
                return serviceResponse;
            }

            // Parsing happens only after ValidateXSD succeeded, so MetaData is known to be
            // well-formed at this point.
            configurationModel.TenantId = finxContext.TenantId;
            configurationModel.XmlMetaData = XElement.Parse(configurationModel.MetaData);
            configurationModel.Type = ServerConfigurationType.Plugin;

            // UpdateNameWithXML copies the model's Name into the root's name attribute and
            // rewrites MetaData from the XML. Because no stored metadata is passed, the saved
            // MetaData is always the reformatted XElement text.
            bool nameChanged = UpdateNameWithXML(configurationModel);

            ServerConfiguration serverConfiguration = WFMap.mapper.Map<WFServerConfigurationModel, ServerConfiguration>(configurationModel);

            configRepository.Add(serverConfiguration);
            // The Guid is assigned after Add, but before SaveChangesAsync, so the saved row
            // carries it.
            serverConfiguration.Id = Guid.NewGuid();
            await configRepository.SaveChangesAsync();


            if (AuditLogger.IsAuditEnabled() == true)
            {
                string newValues = GetAuditPluginConfigValues(serverConfiguration);
                // On create there is nothing to compare against, so the old values are empty and
                // the new values hold the saved row's Id, Name and MetaData.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Plugin, Guid.Empty, string.Empty, newValues, "Plugin Key Created Successfully", EnumActivity.Create);
            }

            logger.LogInformation("Plugin created with ID: " + configurationModel.Id);
            serviceResponse.Result = serverConfiguration.Name.ToString();
            serviceResponse.ResponseStatus = ResponseStatus.Created;
            logger.LogDebug(Constants.Exiting);

            return serviceResponse;

        }

        public async Task<ServiceResponse<bool>> UpdatePluginConfig(Guid pluginId, WFServerConfigurationModelPut configurationModel)
        {
            logger.LogDebug(Constants.Entering);
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            string strMessage = string.Empty;

            // The lookup matches by Id and tenant, so an Id that belongs to another tenant reports
            // RecordNotFound.
            var serverConfig = await configRepository.GetSingle(x => x.Id == pluginId && x.TenantId == finxContext.TenantId);

            if (serverConfig == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.RecordNotFound;
                serviceResponse.AddError("Plugin_Name_NotFound ", "Plugin with Id: " + pluginId + " doesn't exists under TenantId: " + finxContext.TenantId);
                return serviceResponse;
            }
            // The stored XML is kept so UpdateNameWithXML can compare it with the incoming XML
            // after the name attribute has been applied.
            XElement metadata = serverConfig.XmlMetaData;
            string oldValues = string.Empty;
            // The old values are serialized before the tracked entity is changed below, so the
            // audit records the state as it was before the update.
            if (AuditLogger.IsAuditEnabled() == true)
            {
                oldValues = GetAuditPluginConfigValues(serverConfig);
            }

            var lookup = await lookupRepository.GetSingle(x => x.Name.Equals("Plugin", StringComparison.InvariantCultureIgnoreCase));
            if (lookup == null)
            {
                logger.LogInformation("Validation failed. No XSD available to validate");
                serviceResponse.AddError("XSD_ValidationFailed", "Validation failed.No XSD available to validate");
                serviceResponse.ResponseStatus = ResponseStatus.ValidationError;
                return serviceResponse;
            }
            else if (!ValidateXSD(configurationModel.MetaData, lookup.ValidateSchema, out strMessage))
            {
                logger.LogInformation("Invalid XML format. Validation Message: {0}", strMessage);
                serviceResponse.AddError("Invalid_XML_Format", strMessage);
                serviceResponse.ResponseStatus = ResponseStatus.InValidFormat;
                return serviceResponse;
            }


            configurationModel.XmlMetaData = XElement.Parse(configurationModel.MetaData);

            // The check catches a rename in either place. One case is the name attribute in the
            // new XML differing from the model's Name while the rest of the XML equals the stored
            // XML. The other is the model's Name differing from the stored name, compared
            // case-sensitively: stored "Alpha" and requested "alpha" count as a change and are
            // rejected.
            bool nameChanged = UpdateNameWithXML(configurationModel, metadata) || !serverConfig.Name.Equals(configurationModel.Name);

            if (nameChanged)
            {
                logger.LogInformation("Only Plugin Name changed with ID: {0} ", configurationModel.Id);
                serviceResponse.Result = false;
                serviceResponse.ResponseStatus = ResponseStatus.InValidFormat;
                serviceResponse.AddError("PluginName_Cannot_Change", "Plugin Name cannot be changed");
                logger.LogDebug(Constants.Exiting);
                return serviceResponse;
            }

            // MetaData may have been rewritten by UpdateNameWithXML from the parsed XML, so the
            // stored text is the XElement serialization rather than the raw request string.
            serverConfig.MetaData = configurationModel.MetaData;
            serverConfig.XmlMetaData = configurationModel.XmlMetaData;

            await configRepository.SaveChangesAsync();

            if (AuditLogger.IsAuditEnabled() == true)
            {
                string newValues = GetAuditPluginConfigValues(serverConfig);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Plugin, Guid.Empty, oldValues, newValues, "Plugin Key Updated Successfully", EnumActivity.Update);
            }

            logger.LogInformation("Plugin updated for ID: {0} ", serverConfig.Id);

            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug(Constants.Exiting);

            return serviceResponse;

        }

        public async Task<ServiceResponse<bool>> DeletePluginConfig(Guid[] pluginIds)
        {
            logger.LogDebug(Constants.Entering);
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            List<Guid> PluginIdsList = pluginIds.ToList<Guid>();
            // The rows are matched by Id and tenant in one query, so the whole request succeeds or
            // fails together.
            var configIDs = await configRepository.Get(x => pluginIds.Contains(x.Id) && x.TenantId == finxContext.TenantId).ToListAsync();
            // Deletion happens only if every requested Id was found. Duplicate Ids, such as {A,
            // A}, return one row against a count of two and are reported as not found. An empty
            // array matches zero rows, so it passes and deletes nothing.
            if (configIDs == null || !configIDs.Count.Equals(pluginIds.Count()))
            {
                serviceResponse.ResponseStatus = ResponseStatus.RecordNotFound;
                serviceResponse.AddError("Plugin_Name_NotFound ", "Plugin with Ids doesn't exists under TenantId: " + finxContext.TenantId);
                return serviceResponse;
            }

            configRepository.DeleteRange(configIDs);

            string oldValue = string.Empty;
            if (AuditLogger.IsAuditEnabled() == true)
            {
                // The removed entities are still held in the list, so they can be serialized after
                // DeleteRange and before SaveChangesAsync commits the removal.
                oldValue = GetAuditPluginConfigValues(configIDs);
            }
            await configRepository.SaveChangesAsync();

            if (AuditLogger.IsAuditEnabled() == true)
            {
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Plugin, Guid.Empty, oldValue, string.Empty, "Plugin Key Deleted Successfully", EnumActivity.Delete);
            }

            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug(Constants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// The method returns true only if the schema loads and the whole document validates
        /// against it. Any exception becomes false with one fixed message, so the specific parse or
        /// validation error is not passed back.
        /// </summary>
        private bool ValidateXSD(string xmlToValidate, string strXSD, out string strMessage)
        {
            logger.LogDebug(Constants.Entering);
            strMessage = string.Empty;
            bool bValidated = true;
            XmlTextReader objXMLTextReader = null;
            XmlTextReader objXmlTextReaderNew = null;
            try
            {
                objXmlTextReaderNew = new XmlTextReader(new StringReader(xmlToValidate));
                // With a null XmlResolver, external resources such as DTDs or schema includes are
                // not fetched, for either the document reader or the schema reader.
                objXmlTextReaderNew.XmlResolver = null;
                objXMLTextReader = new XmlTextReader(new StringReader(strXSD));
                objXMLTextReader.XmlResolver = null;
                //Create an XmlSchema from the reader.
                XmlSchema saved_schema = XmlSchema.Read(objXMLTextReader, null);
                // No ValidationEventHandler is attached, so the first schema violation throws and
                // is caught below. The empty loop reads to the end so every node gets validated.
                using (XmlValidatingReader validating_reader = new XmlValidatingReader(objXmlTextReaderNew))
                {
                    validating_reader.XmlResolver = null;
                    validating_reader.Schemas.Add(saved_schema);
                    while (validating_reader.Read())
                    {
                    }
                }
            }
            catch
            {
                // A null or malformed XML string, a malformed XSD, or a schema violation all land
                // here with the same message.
                strMessage = "The configuration xml is not correct.";
                bValidated = false;
            }

            logger.LogDebug(Constants.Exiting);
            return bValidated;
        }
        /// <summary>
        /// This Method is used to Update the  Config Key Name with the XML, if the config value XML doesn't contain the Config Key Name.
        /// and compares the metadata with the input passed with metadata present in the client and assigns this changes the metadata back
        /// </summary>
        /// <param name="serverconfig"></param>
        private bool UpdateNameWithXML(WFServerConfigurationModelPut serverconfig, XElement metadata = null)
        {
            bool result = false;
            logger.LogDebug(Constants.Entering);
            // The root element must carry the name attribute. If it is missing, Attribute returns
            // null and reading Value throws.
            if (!serverconfig.Name.Equals(serverconfig.XmlMetaData.Attribute(Constants.Name).Value))
            {
                serverconfig.XmlMetaData.SetAttributeValue(Constants.Name, serverconfig.Name);
                result = true;
            }

            // The result is reset to false whenever there is no stored XML to compare with, or
            // when the stored XML differs from the new XML. It therefore stays true only when the
            // name attribute alone was changed and the rest of the XML matches the stored
            // metadata.
            if (metadata == null || !(metadata.ToString().Equals(serverconfig.XmlMetaData.ToString())))
            {
                // Regenerating MetaData from the XElement keeps the string form in step with the
                // name attribute that may have been set above.
                serverconfig.MetaData = serverconfig.XmlMetaData.ToString();
                result = false;
            }
            logger.LogDebug(Constants.Exiting);
            return result;
        }

        public ServiceResponse<IQueryable<WFServerConfigurationModel>> GetWorkflowConfigKeyDetails()
        {
            logger.LogDebug(Constants.Entering);
            ServiceResponse<IQueryable<WFServerConfigurationModel>> result = new ServiceResponse<IQueryable<WFServerConfigurationModel>>();

            // Rows of any status are returned. The projection sets Status to the constant Active
            // rather than copying the stored value.
            result.Result = configRepository.GetPluginsQuery(x => x.TenantId == finxContext.TenantId && x.Type == ServerConfigurationType.WorkflowConfig).Select(config => new WFServerConfigurationModel()
            {
                Id = config.Id,
                TenantId = config.TenantId,
                Name = config.Name,
                MetaData = config.MetaData,
                Status = ServerConfigurationStatus.Active,
                Type = config.Type
            }).AsQueryable();

            logger.LogDebug(Constants.Exiting);
            return result;
        }

        /// <summary>
        /// This method is used to get configgkey values be used for audit logs
        /// </summary>
        /// <param name="serverConfiguration"></param>
        /// <returns></returns>
        private string GetAuditPluginConfigValues(List<ServerConfiguration> serverConfiguration)
        {
            // Deletes are audited with a JSON array of {Name, Id, MetaData}, one element per row.
            var objJson = serverConfiguration.Select(objAppDefaults => new { objAppDefaults.Name, objAppDefaults.Id, objAppDefaults.MetaData });
            return JsonConvert.SerializeObject(objJson);
        }
        private string GetAuditPluginConfigValues(ServerConfiguration serverConfig)
        {
            // Creates and updates are audited with a single JSON object of {Id, Name, MetaData}
            // for the one row involved.
            var objJson = new { serverConfig.Id, serverConfig.Name, serverConfig.MetaData };
            return JsonConvert.SerializeObject(objJson);
        }
    }
}
