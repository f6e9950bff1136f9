using System;
using System.Collections.Generic;

namespace Talberen.Studio.Central.FinxHelper.Services
{
    public partial class SetFileContent
    {
        public void SetDDFileContent(Dictionary<string, object> fileContent)
        {
            // Any failure, such as a key already in the map or a null value, stops the filling and
            // is passed on, and entries added before it stay in the map.
            try
            {
                 fileContent.Add(key: "SAPClient", value: Data["SAPClient"].ToString());
                 fileContent.Add(key: "SAPSystemID", value: Data["SAPSystemID"].ToString());
                 fileContent.Add(key: "Title", value: Data["Title"].ToString());
                 // The dictionary's Version value goes under the key "_UIVersionString".
                 fileContent.Add(key: "_UIVersionString", value: Data["Version"].ToString());
                 fileContent.Add(key: "DictionaryType", value: Data["DictionaryType"].ToString());
                 fileContent.Add(key: "FILE", value: Data["FileContent"].ToString());

            } catch(Exception ex) {
                var error=ex.Message;
                throw;
            }
            

        }

    }
}
