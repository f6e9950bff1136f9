/*
 * Wraps a System.Web HttpRequest as a key-value collection for workflow code. Each lookup tries
 * the plain key first and, only if that finds nothing, retries with the same key prefixed by
 * "svform_". GetValues reads only posted form fields, while GetValue uses the request indexer,
 * which also searches the query string, cookies and server variables.
 */
using MelriTro.Workflow.Interfaces;
using System.Web;

namespace MelriTro.WF.Impl
{
    public class KeyValuePairCollectionWebImpl : IKeyValuePairCollection
    {
        private HttpRequest request;
        public KeyValuePairCollectionWebImpl(HttpRequest theRequest)
        {
            this.request = theRequest;
        }

        public string[] GetValues(string theKey)
        {
            // A null or zero-length result triggers the prefixed retry, and a null after that
            // becomes an empty array, so callers never get null here.
            var theValue = request.Form.GetValues(theKey);
            if (theValue == null || theValue.Length == 0)
            {
                theValue = request.Form.GetValues("svform_" + theKey);
            }

            if (theValue == null)
            {
                theValue = new string[] { };
            }

            return theValue;
        }

        public string GetValue(string theKey)
        {
            var theValue = request[theKey];
            // Only null triggers the fallback, so an empty value is returned as is, and null comes
            // back when neither key exists.
            if (theValue == null)
            {
                theValue = request["svform_" + theKey];
            }

            return theValue;
        }

        public string GetFormattedValue(string theKey)
        {
            return this.GetValue(theKey);
        }

        public string[] GetKeys()
        {
            // Form keys come first and query string keys follow them; a name present in both
            // sources appears twice.
            var theKeys = (new string[request.Form.AllKeys.Length + request.QueryString.AllKeys.Length]);
            System.Array.Copy(request.Form.AllKeys, theKeys, request.Form.AllKeys.Length);
            System.Array.Copy(request.QueryString.AllKeys, 0, theKeys, request.Form.AllKeys.Length, request.QueryString.AllKeys.Length);
            return theKeys;
        }
    }
}
