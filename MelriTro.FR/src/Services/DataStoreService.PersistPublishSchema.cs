/*
 * Validates a publish request against its library and, once every check passes, queues its
 * reference-data notification. For a template publish that carries file info, it also queues data
 * flows, stores the schema template and writes a start/end pair of comparison log entries. Checks
 * run in a fixed order: library, template (template publishes only), reference data without a
 * library, then reference data with the library. The first failing check returns false with its
 * first error message, and later steps do not run.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        public async Task<ServiceResponse<bool>> PersistPublishSchema(PublishSchemaPost publishSchema, Guid libraryId, HttpContext CurrentHttpContext)
        {
            // The class name, rather than the method name, tags the start and end log messages.
            var methodName = typeof(DataStoreService).Name.ToString(); ;
            _logger.LogInformation(methodName + " is Started", new object[] {(methodName+" is Started") });
            // Validate services return
            var serviceValidationResult = await this.ValidateServiceReturningsAsync(publishSchema, libraryId, "Library");
            // Each failure response takes its message from the validator's Errors: a null or empty
            // list, or a null first entry, gives an empty string; otherwise the first entry's
            // Message is used.
            if (!serviceValidationResult.ReturnValue)
            {
                return new ServiceResponse<bool>()
                {

                    ReturnValue = false,
                    SubCode = ErrorCodes.CustomMessage,
                    Error = serviceValidationResult.Errors != null && serviceValidationResult.Errors.Any()
                                ? serviceValidationResult.Errors[0] != null
                                    ? serviceValidationResult.Errors[0].Message
                                    : string.Empty
                                : string.Empty
                };
            }

            // PublishType is a string, so this is an exact, case-sensitive match against the enum
            // member's name; any other value skips the template check and the template branch
            // below.
            if (publishSchema.PublishType == PublishType.Template.ToString())
            {
                var serviceValidationResultForTemplate = await this.ValidateServiceReturningsAsync(publishSchema, null, "Template");
                if (!serviceValidationResultForTemplate.ReturnValue)
                {
                    return new ServiceResponse<bool>()
                    {

                        ReturnValue = false,
                        SubCode = ErrorCodes.CustomMessage,
                        Error = serviceValidationResultForTemplate.Errors != null && serviceValidationResultForTemplate.Errors.Any()
                                    ? serviceValidationResultForTemplate.Errors[0] != null
                                        ? serviceValidationResultForTemplate.Errors[0].Message
                                        : string.Empty
                                    : string.Empty
                    };
                }
            }

            // Reference data is validated twice: first with no library id here, then scoped to
            // libraryId below; both must pass.
            var refDataServiceValidationResult = await this.ValidateServiceReturningsAsync(publishSchema, null, "ReferenceData");
            if (!refDataServiceValidationResult.ReturnValue)
            {
                return new ServiceResponse<bool>()
                {

                    ReturnValue = false,
                    SubCode = ErrorCodes.CustomMessage,
                    Error = refDataServiceValidationResult.Errors != null && refDataServiceValidationResult.Errors.Any()
                                ? refDataServiceValidationResult.Errors[0] != null
                                    ? refDataServiceValidationResult.Errors[0].Message
                                    : string.Empty
                                : string.Empty
                };
            }

            var refLibraryServiceValidationResult = await this.ValidateServiceReturningsAsync(publishSchema, libraryId, "ReferenceData");
            if (!refLibraryServiceValidationResult.ReturnValue)
            {
                return new ServiceResponse<bool>()
                {

                    ReturnValue = false,
                    SubCode = ErrorCodes.CustomMessage,
                    Error = refLibraryServiceValidationResult.Errors != null && refLibraryServiceValidationResult.Errors.Any()
                                ? refLibraryServiceValidationResult.Errors[0] != null
                                    ? refLibraryServiceValidationResult.Errors[0].Message
                                    : string.Empty
                                : string.Empty
                };
            }

            // Enqueueing begins only after all validations above have succeeded.
            if (publishSchema != null)
           {
                // The reference-data notification is queued for every publish type, before any
                // template work.
                await EnqueueReferenceData(publishSchema.ReferenceDataNotification, libraryId);

                // The template branch needs all three conditions; without a TemplateStructure or
                // its FileInfo, only the reference data is queued and the call still succeeds.
                if (publishSchema.PublishType == PublishType.Template.ToString() &&
                    publishSchema.TemplateStructure != null && publishSchema.TemplateStructure.FileInfo != null)
                {
                    await EnqueueDataFlows(publishSchema, libraryId);
                    // Both ids come from the same TempUrl token, so tempId and CompId hold the
                    // same value. tempId keys the stored template, and CompId keys both comparison
                    // log entries.
                    var tempId = ExtractTemplateIdFromToken(publishSchema.TemplateStructure.FileInfo.TempUrl);
                    var CompId= ExtractTemplateIdFromToken(publishSchema.TemplateStructure.FileInfo.TempUrl);
                    await StoreSchemaTemplate(publishSchema, tempId, libraryId);

                    // IsNewVersion picks the label and stage: a new version logs under
                    // VersionSchemaChange, otherwise under AutoComparison. Each branch writes
                    // CompareStarted immediately followed by CompareEnded.
                    if(publishSchema.IsNewVersion)
                    {
                        await _comparisonLogMetadataService.LogActionAsync(CompId,"Data_flow_additional",ComparisonAction.CompareStarted,SchemaChangeStage.VersionSchemaChange, CurrentHttpContext, null, null, CompId);
                        await _comparisonLogMetadataService.LogActionAsync(CompId, "Data_flow_additional", ComparisonAction.CompareEnded, SchemaChangeStage.VersionSchemaChange, CurrentHttpContext, null, null, CompId);
                    }
                    else
                    {
                        await _comparisonLogMetadataService.LogActionAsync(CompId,"Data_flow_auto_comp", ComparisonAction.CompareStarted, SchemaChangeStage.AutoComparison, CurrentHttpContext, null, null, CompId);
                        await _comparisonLogMetadataService.LogActionAsync(CompId, "Data_flow_auto_comp", ComparisonAction.CompareEnded, SchemaChangeStage.AutoComparison, CurrentHttpContext, null, null, CompId);
                    }
                }
            }
            _logger.LogInformation(methodName + " is Ended", new object[] { (methodName + " is Ended") });
            // True is returned whenever validation passed, whether or not the template branch ran.
            return new ServiceResponse<bool> { ReturnValue = true, };
        }
    }
}
