/*
 * Single-field result shape carrying one non-null Guid license key.
 */
using System;

namespace MelriTro.DAL
{
    public class LicenseIdProjection
    {
        #region Public Properties
        public Guid LicenseId { get; set; }
        #endregion
    }
}
