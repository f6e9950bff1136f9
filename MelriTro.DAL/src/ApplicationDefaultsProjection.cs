/*
 * Single-field result shape carrying one application-defaults Guid key.
 */
using System;

namespace MelriTro.DAL
{
    public class ApplicationDefaultsProjection
    {
        #region Public Properties
        public Guid ApplicationDefaultsId { get; set; }
        #endregion
    }
}
