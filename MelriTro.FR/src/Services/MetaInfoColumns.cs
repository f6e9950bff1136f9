/*
 * Holds string keys for meta-information columns, with each value equal to its member name.
 */
namespace MelriTro.FR.Services
{
    public  struct MetaInfoColumns
    {
        public const string ScriptName = "ScriptName";
        public const string Scripts = "Scripts";
        public const string SheetName = "SheetName";
        /// <summary>
        /// Unlike the const keys, these are assignable static fields and cannot be used as
        /// compile-time constants.
        /// </summary>
        public static string ScriptType = "ScriptType";
        public static string GuiDependency = "GuiDependency";
    }
  
}
