/*
 * Wraps one stored file record as a set of named, typed FileProperty values and writes edits back.
 * The constructor reflects over ModelType: each non-virtual property marked with
 * FilePropertyAttribute is read from FileDetails through the EntityType property named by the
 * attribute's InternalName. The property named PropPromotionValues instead expands into one custom
 * property per entry of the Promotedfields JSON array, with values taken from JSON stored on the
 * entity. Callers read and set values through the string indexer, then call Update, which copies
 * each modified value onto a target object, either directly or into the promoted-values JSON.
 * PromotedProperties and PromotedPropertiesValues are shared between the constructor and Update.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using MelriTro.DAL;
using MelriTro.SharedInfra.CommonFunctions;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models.UG
{
    public class FileProperties
    {
        public Guid TenantId { get; private set; }
        public Guid TeamspaceId { get; private set; }
        public Guid StoreId { get; private set; }
        public Guid FileId { get; private set; }
        public LibraryType LibraryType { get; private set; }
        public Guid UserId { get; private set; }
        public JArray PromotedProperties { get; private set; }
        public JObject PromotedPropertiesValues { get; private set; }
        public Object DbObject { get; }
        Type ModelType { get; set; }
        Type EntityType { get; set; }

        List<FileProperty> _fileProperties = new List<FileProperty>();

        public FileProperties(FinxContext finxContext, Guid StoreId, LibraryType libraryType, Guid FileId, Object FileDetails, string Promotedfields, Type ModelType, Type EntityType)
        {
            // Calling .Value on the context's nullable ids requires each one to be set; a missing
            // one throws InvalidOperationException.
            TenantId = finxContext.TenantId.Value;
            TeamspaceId = finxContext.TeamspaceId.Value;
            UserId = finxContext.LoggedInUserId.Value;
            this.StoreId = StoreId;
            this.FileId = FileId;
            this.LibraryType = libraryType;
            DbObject = FileDetails;
            this.ModelType = ModelType;
            this.EntityType = EntityType;

            if (!String.IsNullOrEmpty(Promotedfields))
            {
                // When Promotedfields is null or empty, PromotedProperties stays null.
                PromotedProperties = JArray.Parse(Promotedfields);
            }
            var GetAllProperties = ModelType.GetProperties();
            foreach (var item in GetAllProperties)
            {
                // Properties whose getter is virtual are skipped entirely.
                if (!item.GetGetMethod().IsVirtual)
                {

                    bool isReadOnly = false;

                    Type internalType = null;
                    string InternalName = null;
                    if (item.Name != "PropPromotionValues")
                    {
                        // With no FilePropertyAttribute, InternalName stays null, the EntityType
                        // lookup below finds nothing, and the property is left out.
                        var Attribute = item.GetCustomAttributesData().Where(x => x.AttributeType == typeof(FilePropertyAttribute)).SingleOrDefault();
                        if (Attribute != null)
                        {
                            var InternalNameAttribute = Attribute.NamedArguments.Where(x => x.MemberName == "InternalName").SingleOrDefault();

                            // A named argument not set in the attribute usage is absent from
                            // NamedArguments, so SingleOrDefault returns the default struct whose
                            // TypedValue.ArgumentType is null; that check is what detects an
                            // absent argument.
                            if (InternalNameAttribute.TypedValue.ArgumentType != null && InternalNameAttribute.TypedValue!=null && InternalNameAttribute.TypedValue.Value!=null)
                            {
                                InternalName = InternalNameAttribute.TypedValue.Value.ToString();
                            }
                            var isReadOnlyAttribute = Attribute.NamedArguments.Where(x => x.MemberName == "IsReadOnly").SingleOrDefault();

                            // IsReadOnly counts only when it is given explicitly as true.
                            if (isReadOnlyAttribute.TypedValue.ArgumentType != null && (bool)isReadOnlyAttribute.TypedValue.Value==true)
                            {
                                isReadOnly = true;
                            }
                            var internalTypeAttribute = Attribute.NamedArguments.Where(x => x.MemberName == "FieldType").SingleOrDefault();

                            if (internalTypeAttribute.TypedValue.ArgumentType != null && internalTypeAttribute.TypedValue != null && internalTypeAttribute.TypedValue.Value != null)
                            {
                                internalType = (Type)internalTypeAttribute.TypedValue.Value;
                            }
                        }




                        // The value is read through the entity property, but the FileProperty is
                        // keyed by the model property's name; InternalName keeps the entity name
                        // for Update. A model property Title with InternalName "FileTitle" is
                        // found as fileProperties["title"] and saved to FileTitle.
                        var Property = EntityType.GetProperties().Where(x => x.Name == InternalName).FirstOrDefault();
                        if (Property != null)
                        {
                            // Ordinary columns are marked as not custom.
                            _fileProperties.Add(new FileProperty( item.Name, Property.GetValue(FileDetails), item.PropertyType, false, isReadOnly, internalType, InternalName));
                        }
                    }
                    else
                    {
                        string PropPromotionValues = null;
                        // The PropPromotionValues model property must carry the attribute; its
                        // InternalName names the entity property that holds the saved promoted
                        // values as a JSON string.
                        var Attribute = item.GetCustomAttributesData().Where(x => x.AttributeType == typeof(FilePropertyAttribute)).SingleOrDefault();
                        var InternalNameAttribute = Attribute.NamedArguments.Where(x => x.MemberName == "InternalName").SingleOrDefault();

                        if (InternalNameAttribute.TypedValue.ArgumentType != null && InternalNameAttribute.TypedValue != null && InternalNameAttribute.TypedValue.Value != null)
                        {
                            InternalName = InternalNameAttribute.TypedValue.Value.ToString();
                        }
                        var Property = EntityType.GetProperties().Where(x => x.Name == InternalName).FirstOrDefault();
                        if (Property != null)
                        { 
                            PropPromotionValues = Property.GetValue(FileDetails) != null ? Property.GetValue(FileDetails).ToString() : null;
                        }

                        if(!String.IsNullOrEmpty(Promotedfields))
                        {
                            if (!String.IsNullOrEmpty(PropPromotionValues) )
                            {
                                // Parsed once; this object maps each RuntimeId to its saved value
                                // and is reused by Update.
                                PromotedPropertiesValues = JObject.Parse(PropPromotionValues);
                            }
                            // Each array entry needs dataType (a number read as ComposerDataType),
                            // RuntimeId and name; value is an optional default.
                            foreach (var prop in PromotedProperties)
                            {
                                int name = int.Parse(((JValue)prop["dataType"]).Value.ToString());

                                // The enum name is mapped to a .NET type by TypeNameTOSystemType,
                                // and a TypeConverter for that type converts the JSON values.
                                string type = ((ComposerDataType)name).ToString();
                                string RuntimeName = ((JValue)prop["RuntimeId"]).Value.ToString();
                                string fieldName = ((JValue)prop["name"]).Value.ToString();
                                Type ResolveType = CommonFunctions.CommonFunctions.TypeNameTOSystemType(type);
                                TypeConverter converter = TypeDescriptor.GetConverter(ResolveType);

                                object value = null;
                                if (prop["value"] != null)
                                {
                                    // A non-empty bit default such as "1" becomes true and then
                                    // the string "True", which is written back into the
                                    // PromotedProperties entry itself before the converter reads
                                    // it.
                                    if(type.ToLower() == "bit")
                                    {
                                        string testProp = Convert.ToString(((JValue)prop["value"]).Value);
                                        if(!String.IsNullOrEmpty(testProp))
                                        {
                                            ((JValue)prop["value"]).Value = Convert.ToBoolean(Convert.ToInt32(((JValue)prop["value"]).Value)).ToString();
                                        }
                                        
                                    }
                                    value = converter.ConvertFrom(((JValue)prop["value"]).Value);
                                }
                               
                               // A saved value for the RuntimeId overrides the default: a bit
                               // field with default "1" and saved "0" yields true first, then
                               // false via Convert.ToInt32 and Convert.ToBoolean. An empty saved
                               // bit string keeps the default.
                               if (PromotedPropertiesValues != null && PromotedPropertiesValues[RuntimeName] != null)
                                {
                                    if (type.ToLower() == "bit")
                                    {
                                        string testProp = Convert.ToString(((JValue)PromotedPropertiesValues[RuntimeName]).Value);
                                        if (!String.IsNullOrEmpty(testProp))
                                        {
                                            value = Convert.ToBoolean(Convert.ToInt32(((JValue)PromotedPropertiesValues[RuntimeName]).Value));
                                        }
                                    }
                                    else
                                    {
                                       value = converter.ConvertFrom(((JValue)PromotedPropertiesValues[RuntimeName]).Value);
                                    }
                                        
                                }

                                // Promoted entries are keyed by their display name, are never
                                // read-only, and keep the RuntimeId as InternalName; the resolved
                                // type serves as both Type and InternalType.
                                _fileProperties.Add(new FileProperty(fieldName, value, ResolveType, true, false, ResolveType, RuntimeName));
                            }
                        }   
                    }


                }
            }
        }

        /// <summary>
        /// Lookup is case-insensitive via ToLower on both sides, and the first match wins; the
        /// getter throws when no key matches.
        /// </summary>
        public FileProperty this[string key]
        {
            get
            {
                var property = _fileProperties.Where(x => x.Key.ToLower() == key.ToLower()).FirstOrDefault();

                if (property != null)
                {
                    return property;
                }
                else
                {
                    throw new Exception("Field not found : " + key);
                }


            }
            set
            {
                var pro = _fileProperties.Where(x => x.Key.ToLower() == key.ToLower()).FirstOrDefault();

                // Only value.Value is used: it goes through FileProperty.Value's conversion and
                // read-only check on the existing entry, and the other fields of the passed
                // FileProperty are ignored.
                pro.Value = value.Value;
            }
        }

        /// <summary>
        /// Writes only properties whose IsModified is set and returns the same target object;
        /// IsModified is not cleared, so a later Update writes them again.
        /// </summary>
        public Object Update(Object DbObjectToBeUpdated)
        {
            var properties = DbObjectToBeUpdated.GetType().GetProperties();
            foreach (var item in _fileProperties.Where(x => x.IsModified))
            {
                // Direct properties are matched by InternalName against the target's own
                // properties, so the target needs the entity's property names. This check comes
                // first, so a RuntimeId equal to a property name is written to that property.
                var CorrectProperty = properties.Where(x => x.Name == item.InternalName).SingleOrDefault();

                if (CorrectProperty != null)
                {
                    CorrectProperty.SetValue(DbObjectToBeUpdated, item.Value);
                }
                else if (PromotedProperties.Where(x => ((JValue)x["RuntimeId"]).Value.ToString() == item.InternalName).FirstOrDefault()!=null)
                {
                    var ReferenceProp = PromotedProperties.Where(x => ((JValue)x["RuntimeId"]).Value.ToString() == item.InternalName).FirstOrDefault();

                    int name = int.Parse(((JValue)ReferenceProp["dataType"]).Value.ToString());

                    string type = ((ComposerDataType)name).ToString();
                    Type ResolveType = CommonFunctions.CommonFunctions.TypeNameTOSystemType(type);
                    TypeConverter converter = TypeDescriptor.GetConverter(ResolveType);

                    // A value already of the resolved type is kept as is; any other, such as a
                    // string, goes through the TypeConverter.
                    var convertedValue = ResolveType.IsInstanceOfType(item.Value) ? item.Value : converter.ConvertFrom(item.Value);
                    // An existing key is overwritten in place. Otherwise the key is added, and the
                    // JObject is created when no saved JSON existed.
                    if (PromotedPropertiesValues != null && PromotedPropertiesValues?[item.InternalName] != null)
                    {
                        ((JValue)PromotedPropertiesValues[item.InternalName]).Value = convertedValue;
                    }
                    else
                    {
                        if (PromotedPropertiesValues == null)
                        {
                            PromotedPropertiesValues = new JObject(
                                            new JProperty(item.InternalName, convertedValue));
                        }
                        else
                        {
                            PromotedPropertiesValues.Add(new JProperty(item.InternalName, convertedValue));
                        }
                       
                    }

                    // The whole promoted-values object is reserialized after each promoted change,
                    // so the target must expose a PropPromotionValues property.
                    var PromotedPropo = properties.Where(x => x.Name == "PropPromotionValues").SingleOrDefault();
                    PromotedPropo.SetValue(DbObjectToBeUpdated, Newtonsoft.Json.JsonConvert.SerializeObject(PromotedPropertiesValues));


                }else
                {
                    // A modified property matching neither a target property nor a promoted
                    // RuntimeId throws and stops Update partway; values already assigned stay on
                    // the target.
                    throw new Exception("Field not found: " + item.Key);
                }
            }
            return DbObjectToBeUpdated;
        }
    }
}
