/*
 * Holds one named value with its declared type, where it is stored (InternalName, custom-column
 * flag) and whether it was changed; the setter converts incoming values to the declared type and
 * refuses read-only fields.
 */
using System;

namespace MelriTro.SharedInfra.Models.UG
{
    public class FileProperty
    {
        private object _value;
        public FileProperty(string Key, object Value, Type Type, bool IsCustomColumn, bool IsReadOnly, Type InternalType, string InternalName)
        {
            this.Key = Key;
            // The constructor stores the value as given, with no conversion or read-only check,
            // and IsModified starts false.
            this._value = Value;
            this.Type = Type;
            this.IsModified = false;
            this.IsCustomColumn = IsCustomColumn;
            this.IsReadonly = IsReadOnly;
            this.InternalType = InternalType;
            this.InternalName = InternalName;
        }
        public string Key { get; }
        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {

                if (!this.IsReadonly)
                {
                    this.IsModified = true;
                    // Nullable types are unwrapped, so for int? the value "42" converts to 42,
                    // while null is kept as null.
                    Type propType = Nullable.GetUnderlyingType(this.Type) ?? this.Type;
                    if (value == null && Nullable.GetUnderlyingType(this.Type) != null)
                    {
                        _value = null;
                    }
                    else if (propType == typeof(Guid))
                    {
                        _value = Guid.Parse(value.ToString());
                    }else
                    {
                        try
                        {
                            _value = Convert.ChangeType(value, propType);
                        }catch(Exception)
                        {
                            // Conversion failures are rethrown as a plain Exception naming the
                            // value and the target type.
                            throw new Exception("could not convert value :" + value.ToString() + " to Type :" + propType.Name);
                        }
                    }
                }
                else
                {
                    throw new Exception("'" + this.Key + "' is read only field");
                }
            }
        }
        public Type Type { get; }
        public bool IsModified { get; private set; }
        public bool IsCustomColumn { get; }
        public bool IsReadonly { get; }

        public Type InternalType { get; }
        public string InternalName { get; }
    }
}
