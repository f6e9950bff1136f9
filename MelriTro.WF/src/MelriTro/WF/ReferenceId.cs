using System;
using System.Collections.Generic;

namespace MelriTro.WF
{
    /// <summary>
    /// Encapsulates logic to construct and use a reference id.
    /// </summary>
    public class ReferenceId
    {
        private string id;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="theId">The whole id</param>
        public ReferenceId(string theId)
        {
            id = theId;
        }

        /// <summary>
        /// Constructor that takes the two parts of an external item - List Guid, and Item Id.
        /// </summary>
        /// <param name="theListGuid">List Guid</param>
        /// <param name="theItemId">Item Id</param>
        public ReferenceId(string theListGuid, string theItemId)
        {
            // Joins the two parts with a semicolon, the separator that GetListGuid and GetItemId
            // split on.
            id = theListGuid + ";" + theItemId;
        }

        /// <summary>
        /// Converts to a string.
        /// </summary>
        /// <returns>The whole id.</returns>
        public override string ToString()
        {
            return id;
        }

        /// <summary>
        /// Gets the List Guid portion of the external item.
        /// </summary>
        /// <returns>List Guid</returns>
        public string GetListGuid()
        {
            string listGuid = null;

            // A null or empty id yields null, as does an id without a separator.
            if ((id != null) && (id.Length > 0))
            {
                int index = id.IndexOf(";");

                if (index != -1)
                {
                    // Takes everything before the first semicolon. For "abc;42" the list guid is
                    // "abc".
                    listGuid = id.Substring(0, index);
                }
            }

            return listGuid;
        }

        /// <summary>
        /// Gets the Item Id portion of the external item.
        /// </summary>
        /// <returns>Item Id</returns>
        public int GetItemId()
        {
            // Minus one is returned when the id is null, empty or has no separator.
            int itemId = -1;

            if ((id != null) && (id.Length > 0))
            {
                int index = id.IndexOf(";");

                if (index != -1)
                {
                    // Everything after the first semicolon must parse as an int. For "abc;42" this
                    // gives 42, while "abc;" or "abc;x" throws FormatException.
                    itemId = Convert.ToInt32(id.Substring(index + 1));
                }
            }

            return itemId;
        }
    }
}
