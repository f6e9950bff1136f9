/*
 * Turns the processor's reference-data requests into ReferenceSchemaDataModel objects and sends
 * them in a single IDataStoreService.GetReferenceData call. Each returned item is mapped to a
 * DataConnectionResult named by its UniqueName. DataConnectionProcessor looks up its live form
 * node by that name, so UniqueName has to come back unchanged.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Models;
namespace MelriTro.WF.Services
{
    public class DataConnectionReferenceDataService : IDataConnectionReferenceDataService
    {
        private readonly FinxContext _finxContext;
        private readonly ILogger<DataConnectionReferenceDataService> _logger;
        private readonly IDataStoreService _dataStoreService;

        public DataConnectionReferenceDataService(FinxContext finxContext, ILogger<DataConnectionReferenceDataService> logger, IDataStoreService dataStoreService)
        {
            _logger = logger;
            _finxContext = finxContext;
            _dataStoreService = dataStoreService;
        }

        /// <summary>
        /// Blocks on the store call through .Result, so a failure surfaces wrapped in an
        /// AggregateException. The node on each model and the namespace manager are not passed to
        /// the store.
        /// </summary>
        public List<DataConnectionResult> GetReferenceDataMarkup(List<WFReferenceDataModel> refDataModels, XmlNamespaceManager currentNamespaceManager)
        {
            var referenceDataModelResp = _dataStoreService.GetReferenceData(refDataModels.Select(r => new ReferenceSchemaDataModel
            {
                LibraryName = r.LibraryName,
                Properties = r.Properties,
                SolutionName = r.SolutionName,
                TeamspaceName = r.TeamspaceName,
                UniqueName = r.UniqueName
            }).ToList());
            return referenceDataModelResp.Result.Select(c => new DataConnectionResult
            {
                DataConnectionName = c.UniqueName,
                DataResult = c.SolutionData
            }).ToList();
        }
    }
}
