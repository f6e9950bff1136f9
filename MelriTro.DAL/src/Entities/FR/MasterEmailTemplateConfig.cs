/*
 * Plain holder for one email template's values, with public fields instead of properties and no
 * key or table attribute, so Entity Framework conventions do not map it as an entity.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using MelriTro.DAL;
using System.Data.Entity.Core.Objects;

namespace MelriTro.DAL.Entities.FR {
    #region SeedDataEntity
    public class MasterEmailTemplateConfig {
        public String Name;
        public String CodeName;
        public System.Int16 LanguageId;
        public String Description;
        public String Subject;
        public String Value;
        public System.Int16 AppType;
        public System.Boolean CanDelete;
        public System.Boolean IsActive;
        public System.Boolean IsDeleted;
    }
    #endregion
}
