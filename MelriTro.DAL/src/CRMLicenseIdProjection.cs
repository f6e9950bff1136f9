/*
 * Single-field result shape carrying a CRMLicenseId held as text.
 */
namespace MelriTro.DAL
{
        public class CRMLicenseIdProjection
        {
            #region Public Properties
            public string CRMLicenseId { get; set; }
            #endregion
        }
    
}
