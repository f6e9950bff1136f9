/*
 * Declares a form service's two asynchronous lookups, each taking a process definition ID, a type
 * and a file name and returning either FormFileStringData or a FormFileZombie wrapped in
 * ServiceResponse.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.DAL;
using MelriTro.EmailService;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SVRemotable;
using Talberen.WSDLParsingEngine;
using System.Web;

namespace MelriTro.WF
{
    public interface IFormService
    {
        Task<ServiceResponse<FormFileStringData>> GetFormFilebyProcDefIDAsync(Guid procDefId, string type, string FileName);
        Task<ServiceResponse<WF.Services.FormFileZombie>> GetFormZombiebyProcDefIDAsync(Guid procDefId, string type, string FileName);
    }

}
