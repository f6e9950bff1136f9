/*
 * GETs WindowsCredentialUrl as an OData list of FinxFile and reports true only when that list is
 * non-null and non-empty.
 */
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class WindowsCredentialsManagementService : Talberen.Core.FinxServiceProxy.Services.BaseService
    {
        public bool HasWindowsCred()
        {
            OdataEntity<List<FinxFile>> files = null;
            {
                files = RequestAs<OdataEntity<List<FinxFile>>>(RequestType.GET, WindowsCredentialUrl, null);
            }
            // A null value list counts as no credentials.
            return files.value != null && files.value.Count > 0;
        }
    }
}
