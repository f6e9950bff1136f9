namespace MelriTro.DAL
{
    using System;
    /// <summary>
    /// This class is used as attribute.
    /// This attribute specifies 
    /// 1. If a fields is editable or not
    /// 2. Fields type
    /// 3. Fields internal name
    /// </summary>
    public  class FilePropertyAttribute : System.Attribute
    {
        public bool IsReadOnly { get; set; }
        public Type FieldType { get; set; }
        public string InternalName { get; set; }


        /// <summary>
        /// Parameterless, so usages set IsReadOnly, FieldType and InternalName as named arguments.
        /// </summary>
        public FilePropertyAttribute()
        {
        }
    }
}
