using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Talberen.UtilityFunctions;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Studio.Central.FinxHelper.Services
{
    public partial class SetFileContent
    {
        private string GetDataSourceType(string dataSourceName)
        {
            // The input must be numeric text, because int.Parse throws on anything else, including
            // null.
            dataSourceName = Enum.GetName(typeof(DatasourceType), int.Parse(dataSourceName));
            // Matching is on enum member names, and the returned text sets its own casing: member
            // Access comes back as "MSAccess".
            if (dataSourceName.Equals(DatasourceType.Excel.ToString()))
                return "MSExcel";
            else if (dataSourceName.Equals(DatasourceType.Access.ToString()))
                return "MSAccess";
            else if (dataSourceName.Equals(DatasourceType.WebForm.ToString()))
                return "XMLForms";

            // Any other defined member falls back to Excel.
            return "MSExcel";
        }
    }
}
