using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.Plugins
{
    public class ApproveFile : PluginCommon, IWFPluginAction
    {
        ILogger logger;
        Dictionary<string, string> _fileMetaData = new Dictionary<string, string>();

        public ApproveFile(
             ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<ApproveFile>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");
            WFParms parms = new WFParms();
            parms.parse(arguments, true);

            String query = null;

            // The query argument is taken out of the parameters so that it is not written as
            // metadata.
            if (parms.getParm("query") != null)
            {
                query = parms.getParm("query");
                parms.Remove("query");
            }
      
            String[] keys = parms.getKeys();

            foreach (String key in keys)
            {
                string value = parms.getParm(key);

                // html arguments could have the quote encoded as &quot; if so put it back into quote form for the
                // search engine
                value = value.Replace("&quot;", "\"");

                var keyvalue = getFieldTitle(key);

                // Dictionary.Add throws if two keys give the same title after brackets are
                // removed, for example "[a]" and "a".
                _fileMetaData.Add(keyvalue, value);
            }

            Task<ServiceResponse<bool>> updateMetadataTask = Task.Run(async () =>
            {
                return await fileProcessingService.UpdateFileMetadata(StoreId, ItemId, _fileMetaData);
            });

            // Blocking on Result makes the step wait for the metadata update; a failed update
            // throws with the service's errors instead of reporting the step done.
            ServiceResponse<bool> updateMetadataRet = updateMetadataTask.Result;
            if (updateMetadataRet.ResponseStatus != ResponseStatus.Success)
                throw new FinxException(updateMetadataRet.Errors);

            logger.LogDebug("Exiting");
            return true;

        }

        /// <summary>
        /// Removes every square bracket, so "[Status]" becomes "Status".
        /// </summary>
        public static string getFieldTitle(string token)
        {
            string result = token.Replace("[", "");
            result = result.Replace("]", "");

            return result;


        }

    }

}
