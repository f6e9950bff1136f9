using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.DAL.Models;
using MelriTro.SharedInfra.ViewModelsValidations.ModelVM;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : SharedInfra.IServices.INewDataItemService
    {
    }
}
