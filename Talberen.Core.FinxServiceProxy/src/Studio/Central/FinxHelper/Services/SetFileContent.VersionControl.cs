using Talberen.Core.FinxServiceProxy;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Newtonsoft.Json.Linq;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Studio.Central.FinxHelper.Services
{
    public partial class SetFileContent
    {
        #region <Version Control API>
       
        #endregion
    }
}
