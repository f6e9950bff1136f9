/*
 * Result shape for one manager Guid, nullable so a missing manager reads null.
 */
using System;

namespace MelriTro.DAL
{
    public class ManagerIdProjection
    {
        #region Public Properties
        public Guid? ManagerId { get; set; }
        #endregion
    }
}
