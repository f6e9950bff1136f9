using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Newtonsoft.Json;


namespace MelriTro.SharedInfra
{
    /// <summary>
    /// Static DynamicTypeBuilder class having only one Instance throughout the live of the web API.
    /// Responsible to create Dynamic Assembly, Module at first execution and share the same till the life of application.
    /// This ensures that the vulnerability of multiple assemblies being loaded to memory for single entity is mitigated.
    /// This class has a build type method which build once and shared across the application
    /// </summary>
    public class DynamicTypeBuilder : IDynamicTypeBuilder
    {
        #region Member Variables
        private static object initAssemLockObject = new object();
        private static object typeCreateLockObject = new object();

        public const string DYNAMIC_ASSEMBLY_NAME = "FinxDynamicAssembly";
        public const string DYNAMIC_ASSEMBLY_MODULE_NAME = "FinxDynamicAssemblyModule";

        private AssemblyBuilder assemblyBuilder = null;
        private ModuleBuilder moduleBuilder = null;

        private static object lockObj = new object();
        private static DynamicTypeBuilder instance = null;
        #endregion Member Variables

        #region Constructor
        private DynamicTypeBuilder()
        {
        }
        #endregion Constructor

        #region Methods

        public static DynamicTypeBuilder Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new DynamicTypeBuilder();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// BuildType method having normal properties and no base type
        /// </summary>
        /// <param name="viewname"></param>
        /// <param name="properties"></param>
        /// <param name="customAttributeBuilders"></param>
        /// <param name="reinitializeAssembly"></param>
        /// <returns></returns>
        /// <exception cref="DynamicTypeBuilderException"></exception>
        public Type BuildType(string viewname, Dictionary<string, Type> properties, List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> customAttributeBuilders = null, bool reinitializeAssembly = false)
        {
            try
            {
                return BuildType(null, viewname, properties, customAttributeBuilders, reinitializeAssembly);
            }
            catch (DynamicTypeBuilderException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new DynamicTypeBuilderException(exception);
            }

        }

        /// <summary>
        /// BuildType
        /// </summary>
        /// <param name="baseType"></param>
        /// <param name="viewname"></param>
        /// <param name="properties"></param>
        /// <param name="customAttrBuilderInfoList"></param>
        /// <param name="reinitializeAssembly"></param>
        /// <returns></returns>
        /// <exception cref="DynamicTypeBuilderException"></exception>
        private Type BuildType(Type baseType, string viewname, Dictionary<string, Type> properties, List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> customAttrBuilderInfoList, bool reinitializeAssembly)
        {
            if (reinitializeAssembly)
                assemblyBuilder = null;

            InitializeAssemblyBuilder();

            if ((properties == null || properties.Count == 0) && baseType == null)
            {
                throw new DynamicTypeBuilderException("Properties and base type should not be null or empty");
            }

            Type typeBuilder = assemblyBuilder.GetType(viewname);

            if (typeBuilder == null)
            {
                // Ensure only one thread can define the type at a time since dynamically defining a new type does
                // not seem to be thread-safe.
                lock (typeCreateLockObject)
                {
                    // Check again inside the lock:
                    typeBuilder = assemblyBuilder.GetType(viewname);
                    if (typeBuilder == null)
                    {
                        // Check if a type in a different assembly but in the same module is already exist.
                        typeBuilder = moduleBuilder.GetType(viewname, false, true);

                        TypeBuilder tb = typeBuilder as TypeBuilder;
                        if (tb == null)
                        {
                            if (typeBuilder != null)
                                return typeBuilder;

                            tb = moduleBuilder.DefineType(viewname, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, baseType);
                        }

                        Type[] typeArray = new Type[] { typeof(string) };
                        ConstructorInfo constructor = typeof(TableAttribute).GetConstructor(typeArray);
                        CustomAttributeBuilder attrBuilder = new CustomAttributeBuilder(constructor, new object[] { viewname });
                        tb.SetCustomAttribute(attrBuilder);

                        // Adding JsonObject Attribute.
                        Type[] constructorParameterTypes = new Type[] { typeof(string) };
                        ConstructorInfo JsonObjectAttributeConstructor = typeof(JsonObjectAttribute).GetConstructor(constructorParameterTypes);
                        CustomAttributeBuilder JsonObjectAttrBuilder = new CustomAttributeBuilder(JsonObjectAttributeConstructor, new object[] { viewname });
                        tb.SetCustomAttribute(JsonObjectAttrBuilder);

                        if (properties != null)
                        {
                            PropertyInfo[] baseProperties = null;
                            if (baseType != null)
                                baseProperties = baseType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                            foreach (KeyValuePair<string, Type> propertyInfo in properties)
                            {
                                if (baseProperties != null && baseProperties.Any(q => q.Name.Equals(propertyInfo.Key, StringComparison.OrdinalIgnoreCase)))
                                    continue;

                                CreateDynamicProperty(tb, propertyInfo.Key, propertyInfo.Value, customAttrBuilderInfoList);
                            }
                        }

                        typeBuilder = tb.CreateType();
                    }
                }
            }

            return typeBuilder;
        }

        private void InitializeAssemblyBuilder()
        {
            if (assemblyBuilder == null || moduleBuilder == null)
            {
                lock (initAssemLockObject)
                {
                    if (assemblyBuilder == null || moduleBuilder == null)
                    {
                        AssemblyName assemblyName = new AssemblyName(DYNAMIC_ASSEMBLY_NAME);
                        assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
                        moduleBuilder = assemblyBuilder.DefineDynamicModule(DYNAMIC_ASSEMBLY_MODULE_NAME);
                    }
                }
            }
        }

        private void CreateDynamicProperty(TypeBuilder typeBuilder, string propertyName, Type propertyType, List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> customAttrBuilderInfoList)
        {
            FieldBuilder fieldBuilder = typeBuilder.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);
            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType, null);

            MethodAttributes getSetAttr = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName;

            //for getter implementation of property
            MethodBuilder propertyGetterBuilder = typeBuilder.DefineMethod("get_" + propertyName, getSetAttr, propertyType, Type.EmptyTypes);
            ILGenerator methodBuilderIL = propertyGetterBuilder.GetILGenerator();

            //This is for Loading the argument,index : for instance methods argument 0 is this referener
            methodBuilderIL.Emit(OpCodes.Ldarg_0);
            //This is for getting the property value
            methodBuilderIL.Emit(OpCodes.Ldfld, fieldBuilder);
            //This is for returning the result
            methodBuilderIL.Emit(OpCodes.Ret);

            //for setter implementation   
            MethodBuilder setPropMthdBldr = typeBuilder.DefineMethod("set_" + propertyName, getSetAttr, null, new Type[] { propertyType });

            ILGenerator setProMthdIL = setPropMthdBldr.GetILGenerator();
            //This is for Loading the argument,index : for instance methods argument 0 is this referener
            setProMthdIL.Emit(OpCodes.Ldarg_0);
            //loading second argument,This is for setting the property value(new value)
            setProMthdIL.Emit(OpCodes.Ldarg_1);
            //This is for storing the new field to field builder
            setProMthdIL.Emit(OpCodes.Stfld, fieldBuilder);
            //This is for returning the result,
            setProMthdIL.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(propertyGetterBuilder);
            propertyBuilder.SetSetMethod(setPropMthdBldr);

            if (customAttrBuilderInfoList != null && customAttrBuilderInfoList.Any())
            {
                foreach (Dictionary<string, PropertyCustomAttributeBuilderInfo> propCustomAttrs in customAttrBuilderInfoList)
                {
                    PropertyCustomAttributeBuilderInfo customAttributeBuilderInfo = null;
                    if (propCustomAttrs.ContainsKey(propertyName))
                    {
                        customAttributeBuilderInfo = propCustomAttrs[propertyName];
                        CustomAttributeBuilder attrBuilder = new CustomAttributeBuilder(customAttributeBuilderInfo.AttributeConstructorInfo,
                        customAttributeBuilderInfo.ConstructorParameters, customAttributeBuilderInfo.Properties, customAttributeBuilderInfo.PropertyValues);
                        propertyBuilder.SetCustomAttribute(attrBuilder);
                    }
                }
            }
        }

        #endregion Methods
    }
}
