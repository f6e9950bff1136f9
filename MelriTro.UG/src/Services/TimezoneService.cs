/*
 * Reads time zone records through the time zone repository and exposes them as TimeZoneModel in
 * three ways: one record looked up by an id given as a string, a query over all time zones, and a
 * list shaped by OData query options. The list methods copy the id, display value and UTC offset
 * into each model inside the projection, renaming UtcTimeOffset to OffsetFromUTC. Every outcome is
 * wrapped in a ServiceResponse whose status the caller checks, and only GetById can report
 * NotFound.
 */
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using TimeZone = MelriTro.DAL.TimeZone;
using System.Data.Entity;
using System.Threading.Tasks;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Services
{
    public class TimezoneService :ITimezoneService
    {
        private readonly ITimeZoneRepository timezoneRepository = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<TimezoneService> logger;


        public TimezoneService(ITimeZoneRepository timezoneRepository, FinxContext finxContext, ILogger<TimezoneService> logger)
        {
            this.timezoneRepository = timezoneRepository;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        public async Task<ServiceResponse<TimeZoneModel>> GetById(string timezoneId)
        {
            
                    // The stored id is converted with ToString and compared as text with the
                    // argument, so the caller must pass the id in exactly the string form that
                    // conversion produces.
                    TimeZone timezoneDal = await timezoneRepository.GetSingle(x => x.TimeZoneId.ToString() == timezoneId);
                    ServiceResponse<TimeZoneModel> serviceResponse = new ServiceResponse<TimeZoneModel>();
                    // When nothing matches, Result is left unset and the status is NotFound, so
                    // callers should check the status rather than Result.
                    if (timezoneDal == null)
                    {
                        logger.LogError("Timezone with id " + timezoneId + " doesn't exists");
                        serviceResponse
                            .AddError("User_NotFound", "Timezone with id " + timezoneId + " doesn't exists")
                            .ResponseStatus = ResponseStatus.NotFound;
                        return serviceResponse;
                    }
                    TimeZoneModel timezoneModel = UGMap.mapper.Map<TimeZone, TimeZoneModel>(timezoneDal);
                    serviceResponse.Result = timezoneModel;
                    serviceResponse.ResponseStatus = ResponseStatus.Sucess;
                    logger.LogDebug("Timezone Service layer GetById Method completed");
                    return serviceResponse;
        }

    public ServiceResponse<IQueryable<TimeZoneModel>> GetTimezone()
    {
            logger.LogDebug("Timezone Service layer Get Timezone Odata Method started");
            var serviceResponse = new ServiceResponse<IQueryable<TimeZoneModel>>();

            // Returned as an IQueryable so the caller can add operators, such as filters or
            // ordering, before enumerating it.
            serviceResponse.Result = timezoneRepository.Get(x => true).Select(x => new TimeZoneModel()
        {
            TimeZoneId = x.TimeZoneId,
            TimeZoneValue = x.TimeZoneValue,
            OffsetFromUTC = x.UtcTimeOffset
        }).AsQueryable();
            serviceResponse.ResponseStatus = ResponseStatus.Sucess;
            logger.LogDebug("Timezone Service layer Get department Odata Method completed");
            return serviceResponse;
    }

    /// <summary>
    /// New get method with the oData capabilities
    /// </summary>
    /// <param name="odataQueryOptions"></param>
    /// <returns></returns>
    public async Task<ServiceResponse<List<object>>> Get(object odataQueryOptions)
    {
        logger.LogDebug("Timezone Service layer Get Method started");
            ServiceResponse<List<object>> serviceResponse = new ServiceResponse<List<object>>();
        // The cast throws InvalidCastException for any other argument type; ApplyTo then applies
        // the request's filter, ordering, paging and selection options to the projected query.
        var Response = ((ODataQueryOptions)odataQueryOptions).ApplyTo(timezoneRepository.Get(x => true).Select(x => new TimeZoneModel()
        {
            TimeZoneId = x.TimeZoneId,
            TimeZoneValue = x.TimeZoneValue,
            OffsetFromUTC = x.UtcTimeOffset
        }).AsQueryable()).AsQueryable();

        // Materialised as a list of object because ApplyTo returns a non-generic IQueryable whose
        // elements may be $select wrappers instead of TimeZoneModel.
        serviceResponse.Result = await Response.ToListAsync();
        serviceResponse.ResponseStatus = ResponseStatus.Sucess;
        logger.LogDebug("Timezone Service layer Get Method completed");
        return serviceResponse;
    }

    }
}
