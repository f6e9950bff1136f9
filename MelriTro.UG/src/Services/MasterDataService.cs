/*
 * Reads time zone master data through ITimeZoneRepository and copies each row's offset, id and
 * value into a TimeZoneModel. The single lookup and the full list map the same three fields in the
 * same way, so a change to one mapping belongs in both. Neither method adds errors, so a missing
 * row or an empty table shows only in ResponseStatus.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public class MasterDataService : MelriTro.SharedInfra.IServices.IMasterDataService
    {
        private readonly FinxContext finxContext = null;
        private readonly ILogger<MasterDataService> logger = null;
        private readonly ITimeZoneRepository timeZoneRepository = null;

        public MasterDataService(FinxContext finxContext, ILogger<MasterDataService> logger, ITimeZoneRepository timeZoneRepository)
        {
            this.finxContext = finxContext;
            this.logger = logger;
            this.timeZoneRepository = timeZoneRepository;
        }

        /// <summary>
        /// The status starts as NotFound and becomes Success only once a row with timeZoneId is
        /// found. On a miss, Result is not assigned.
        /// </summary>
        public async Task<ServiceResponse<TimeZoneModel>> GetTimeZoneById(int timeZoneId)
        {
            var serviceResponse = new ServiceResponse<TimeZoneModel>();
            serviceResponse.ResponseStatus = ResponseStatus.NotFound;

            var timeZone = await timeZoneRepository.GetSingle(x => x.TimeZoneId == timeZoneId);
            if (timeZone != null)
            {
                var timeZoneModel = new TimeZoneModel
                {
                    OffsetFromUTC = timeZone.UtcTimeOffset,
                    TimeZoneId = timeZone.TimeZoneId,
                    TimeZoneValue = timeZone.TimeZoneValue
                };
                serviceResponse.Result = timeZoneModel;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }

            return serviceResponse;
        }

        public async Task<ServiceResponse<ICollection<TimeZoneModel>>> GetTimeZones()
        {
            var serviceResponse = new ServiceResponse<ICollection<TimeZoneModel>>();
            serviceResponse.ResponseStatus = ResponseStatus.Fail;

            // The TimeZoneId > 0 filter leaves out rows with id 0 or below. The Fail status set
            // above is always replaced: Success when rows come back, NoContent when the result is
            // null or empty.
            var timezones = await timeZoneRepository.GetAllAsync(x=> x.TimeZoneId > 0);

            var allTimeZones = new List<TimeZoneModel>();
            if (timezones != null && timezones.Count > 0)
            {
                foreach (var timezone in timezones)
                {
                    var timeZoneModel = new TimeZoneModel
                    {
                        OffsetFromUTC = timezone.UtcTimeOffset,
                        TimeZoneId = timezone.TimeZoneId,
                        TimeZoneValue = timezone.TimeZoneValue
                    };
                    allTimeZones.Add(timeZoneModel);
                }
                
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.NoContent;
            }

            // Result is an empty list, not null, in the NoContent case.
            serviceResponse.Result = allTimeZones;
            return serviceResponse;
        }
    }
}
