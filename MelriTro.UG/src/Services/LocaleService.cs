/*
 * Reads locale records through the locale repository and exposes them as models in three ways: one
 * record by id mapped through the shared mapper, a query over all locales, and a list shaped by
 * OData query options. Each method wraps its outcome in a ServiceResponse whose status the caller
 * must check, and only GetById can report NotFound. The two list methods build each LocaleModel
 * inside the query projection, copying just the id and value, so the projection stays part of the
 * query the caller or OData receives.
 */
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System.Data.Entity;
using System.Threading.Tasks;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Services
{
    public class LocaleService : ILocaleService
    {
        private readonly ILocaleRepository localeRepository = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<LocaleService> logger;

        public LocaleService(ILocaleRepository localeRepository, FinxContext finxContext, ILogger<LocaleService> logger)
        {
            this.localeRepository = localeRepository;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        public async Task<ServiceResponse<LocaleModel>> GetById(int localeId)
        {
            logger.LogDebug("Entering");
            // The null check below handles the case where no locale matches the id.
            Locale localeDal = await localeRepository.GetSingle(x => x.LocaleId == localeId);
            ServiceResponse<LocaleModel> serviceResponse = new ServiceResponse<LocaleModel>();
            if (localeDal == null)
            {
                logger.LogError("Locale with id " + localeId + " doesn't exists");
                // Result is left unset on this path, so callers must rely on the NotFound status
                // rather than on a null check of Result.
                serviceResponse
                    .AddError("User_NotFound", "Locale with id " + localeId + " doesn't exists")
                    .ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }
            LocaleModel localeModel = UGMap.mapper.Map<Locale, LocaleModel>(localeDal);
            serviceResponse.Result = localeModel;
            serviceResponse.ResponseStatus = ResponseStatus.Sucess;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        public ServiceResponse<IQueryable<LocaleModel>> GetLocale()
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<LocaleModel>> serviceResponse = new ServiceResponse<IQueryable<LocaleModel>>();

            // The result is handed back as an IQueryable so the caller can compose further
            // operators before it is enumerated.
            serviceResponse.Result = localeRepository.Get(x => true).Select(x => new LocaleModel()
            {
                LocaleId = x.LocaleId,
                LocaleValue = x.LocaleValue
            }).AsQueryable();
            serviceResponse.ResponseStatus = ResponseStatus.Sucess;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// New get method with the oData capabilities
        /// </summary>
        /// <param name="odataQueryOptions"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<object>>> Get(object odataQueryOptions)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<List<object>>();

            // The argument is cast to ODataQueryOptions, so any other type throws
            // InvalidCastException; ApplyTo then layers the request's filter, ordering, paging and
            // selection onto the projected query.
            var Response = ((ODataQueryOptions)odataQueryOptions).ApplyTo(localeRepository.Get(x => true).Select(x => new LocaleModel()
            {
                LocaleId = x.LocaleId,
                LocaleValue = x.LocaleValue
            }).AsQueryable()).AsQueryable();

            // ApplyTo yields a non-generic IQueryable whose elements may be selection wrappers
            // when $select is used, which is why the result is materialised as a list of object
            // rather than LocaleModel.
            serviceResponse.Result = await Response.ToListAsync();
            serviceResponse.ResponseStatus = ResponseStatus.Sucess;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
