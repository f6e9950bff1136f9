/*
 * Static helpers that read a stream fully into a byte array and map between three type
 * vocabularies: SQL column type names, short type names such as "string(max)" or "decimal", and
 * .NET Type objects. TypeToDBType turns a short name into a SQL type, DBTypeTOSystemType turns a
 * SQL type into a .NET type, and TypetoSystemType goes straight from a short name to a .NET type,
 * also accepting the decimal spelling that TypeToDBType emits. The methods share no state and need
 * no call order.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web.UI.WebControls;

namespace MelriTro.FR
{
    /// <summary>
    /// Common functions class
    /// </summary>
    public static class CommonFunctions
    {
        /// <summary>
        /// Copies the stream to byte.
        /// </summary>
        /// <param name="FileStream">The file stream.</param>
        /// <param name="Length">The length.</param>
        /// <returns></returns>
        public static Byte[] CopyStreamToByte(Stream FileStream, int Length)
        {
            // The buffer is sized by the caller's Length, not by the stream, so the result is
            // always exactly Length bytes long.
            Byte[] imageData = new Byte[Length];
            int counter = 0;
            int left = Length;
            int tmpCounter;
            // Read may return fewer bytes than requested, so this loops until Length bytes arrive;
            // for example, Length 10 with reads of 4 and then 6 moves counter from 4 to 10 and
            // left from 6 to 0.
            while (left > 0)
            {
                tmpCounter = FileStream.Read(imageData, counter, left);
                // A zero-byte read means the stream has ended, and any bytes not yet filled stay
                // zero in the returned array.
                if (tmpCounter == 0)
                {
                    break;
                }
                left -= tmpCounter;
                counter += tmpCounter;
            }
            // The stream is closed here, so the caller must not use it after this call.
            FileStream.Close();
            return imageData;
        }

        /// <summary>
        /// Converts given non-null value type to nullable value.
        /// If the given value is already nullable then return it as it is.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Type CreateNullable(Type type)
        {
            // Only value types that are not already Nullable<T> get wrapped: int becomes int?,
            // int? is returned unchanged, and reference types such as string pass through as they
            // are.
            if (type.IsValueType && (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Nullable<>)))
                return typeof(Nullable<>).MakeGenericType(type);
            return type;
        }

        /// <summary>
        /// Gets system type from DB type.
        /// </summary>
        /// <param name="DBType"></param>
        /// <returns></returns>
        public static Type DBTypeTOSystemType(string DBType)
        {
            // Matching is case-insensitive through ToLower, and a null DBType throws before any
            // case is checked.
            switch (DBType.ToLower())
            {
                case "bigint": return typeof(long?);
                case "binary": return typeof(Byte[]);
                case "bit": return typeof(bool?);
                case "char": return typeof(string);
                case "int": return typeof(int?);
                case "smallint": return typeof(short?);
                case "nvarchar": return typeof(string);
                case "varchar":case "nvarchar(max)": return typeof(string);
                case "nchar": return typeof(string);
                case "decimal": return typeof(decimal?);
                case "float": return typeof(double?);
                case "money": return typeof(decimal?);
                // XML content is carried as a string.
                case "xml": return typeof(string);
                case "date": return typeof(DateTime?);
                case "datetime": return typeof(DateTime?);
                case "datetime2": return typeof(DateTime?);
                case "smalldatetime": return typeof(DateTime?);
                case "ntext": return typeof(string);
                case "text": return typeof(string);
                case "tinyint": return typeof(byte?);
                // Names not listed here, including sized forms such as nvarchar(50), fall back to
                // string.
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Gets system type from type name.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Type TypetoSystemType(string type)
        {
            switch (type.ToLower())
            {
                case "string": case "string(max)": return typeof(string);
                case "bit": return typeof(bool?);
                case "char": return typeof(string);
                case "int": return typeof(int?);
                case "datetime": case "date": return typeof(DateTime?);
                // These spellings let the decimal(18, 6) that TypeToDBType produces for "decimal"
                // map back to decimal?.
                case "decimal": case "decimal(18, 6)": case "decimal(18, 0)": return typeof(decimal?);
                // bigint maps to non-nullable long, while the other value types in this method map
                // to nullable types.
                case "bigint": return typeof(long);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Gets DB type from type name.
        /// </summary>
        /// <param name="systemType"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string TypeToDBType(string systemType, int? length)
        {
            string dbType;
            switch (systemType.ToLower())
            {
                case "string(max)": dbType = "nvarchar(max)"; break;
                case "datetime": dbType = "datetime"; break;
                case "date": dbType = "date"; break;
                case "bit": dbType = "bit"; break;
                case "int": dbType = "int"; break;
                case "decimal": dbType = "decimal(18, 6)"; break;
                case "bigint": case "int(64)": dbType = "bigint"; break;
                // The length is nullable: a null or non-positive length leaves plain nvarchar,
                // while ("string", 50) gives nvarchar(50).
                default: dbType = "nvarchar"; if (length > 0) dbType += "(" + length.ToString() + ")"; break;
            }
            return dbType;
        }
    }
}
