using AutoMapper;
using Microsoft.Extensions.Logging;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : SharedInfra.IServices.INewDataItemService
    {
    }
}
